namespace A {
    class AssemblyInfoAttribute : System.Attribute {
        public AssemblyInfoAttribute(string str) { }
    }
}
