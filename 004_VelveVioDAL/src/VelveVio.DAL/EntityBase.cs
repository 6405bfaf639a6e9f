/*
 * EntityBase gives every entity five status flags: modified, new, read-only, selected and
 * cancelled. Each is a plain get/set over a field and nothing in the base changes one flag when
 * another is set. FileLookup inherits these flags and adds four plain fields for an ID, a
 * description, a type and an include/exclude value.
 */
using System;

namespace VelveVio.DAL
{
        public abstract class EntityBase
        {
            #region Fields

             /// <summary>
             /// All five flags start false. The base never raises or clears any of them, so
             /// IsModified stays true until a caller resets it.
             /// </summary>
             bool m_IsModified = false;
             bool m_IsNew = false;
             bool m_IsReadOnly = false;
             bool m_IsSelected = false;
             bool m_IsCancelled = false;


            #endregion
            #region Properties

            public bool IsModified
            {
                get { return m_IsModified; }
                set { m_IsModified = value; }
            }
            public bool IsNew
            {
                get { return m_IsNew; }
                set { m_IsNew = value; }
            }
            public bool IsReadOnly
            {
                get { return m_IsReadOnly; }
                set { m_IsReadOnly = value; }
            }

            public bool IsSelected
            {
                get { return m_IsSelected; }
                set { m_IsSelected = value; }
            }
            public bool IsCancelled
            {
                get { return m_IsCancelled; }
                set { m_IsCancelled = value; }
            }
            #endregion

        }
        /// <summary>
        /// None of these setters touches IsModified, so assigning a FileLookup's fields leaves the
        /// inherited flag as it was.
        /// </summary>
        public class FileLookup : EntityBase
        {
            int m_id;
            string m_Description;
            string m_Type;
            /// <summary>
            /// Stored as free text. No value is checked here.
            /// </summary>
            string m_include_exclude;
            public FileLookup()
            {

            }
            public int ID
            {
                set { m_id = value; }
                get { return m_id; }
            }
            public string Description
            {
                set { m_Description = value; }
                get { return m_Description; }
            }
            public string Type
            {
                set { m_Type = value; }
                get { return m_Type; }
            }
            public string Include_Exclude
            {
                set { m_include_exclude = value; }
                get { return m_include_exclude; }
            }
            
        }
}
