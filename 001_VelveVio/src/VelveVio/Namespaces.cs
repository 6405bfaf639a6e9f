// Namespaces the GUI's files import and that hold nothing the GUI uses.
namespace VelveVio.AdUsers { }
namespace VelveVio.BlockCopyEngine.Services { }
namespace VelveVio.BlockCopyEngine.ClientProxies { }
namespace VelveVio.BlockCopyEngine.RemotableObjects { }
namespace VelveVio.Common.UserSecurity { }
