/*
 * Keeps a static cache of Subject rows (id and name) and turns it into items of a context menu.
 * LoadSubjectCollection reloads the list only while the NeedRefresh.Subjects flag is set, and it
 * clears the flag afterwards. CreateContextMenu and GetNameById call it first. The menu holds a
 * fixed first item, a separator, and then one item per subject in list order, and GetIdByMenuIndex
 * maps a menu index back through that layout.
 */
using System;
using System.Collections.Generic;

namespace SollaVan.Business
{
    public static class SubjectCollection
    {
        private static List<Subject> Subjects = new List<Subject>();
        
        private static void LoadSubjectCollection()
        {
            // Once the flag is false, the cached list is used as it is, even when it is empty.
            if (!NeedRefresh.Subjects) return;
            Subjects.Clear();
            using (System.Data.SqlServerCe.SqlCeCommand command =
                new System.Data.SqlServerCe.SqlCeCommand("SELECT Id, Name FROM Subject"))
            {

                System.Collections.ArrayList rc = Data.Database.ReadValues(command, 0);

                object[] _values = null;
                for (int i = 0; i < rc.Count; i++)
                {
                    _values = (object[])rc[i];
                    // Rows with a null id or name are skipped, so the list can be shorter than the
                    // table.
                    if (_values[0] != DBNull.Value && _values[1] != DBNull.Value)
                    {
                        Subject s = new Subject();
                        s.Id = Convert.ToInt32(_values[0]);
                        s.Name = Convert.ToString(_values[1]);
                        Subjects.Add(s);
                    }
                }
                NeedRefresh.Subjects = false;
            }
        }
        /// <summary>
        /// Shared with IdEqual because the FindIndex predicate receives only the element.
        /// GetNameById sets it just before searching.
        /// </summary>
        static int _idToFind;
        internal static void CreateContextMenu(System.Windows.Forms.MenuItem _menuSubject)
        {
            LoadSubjectCollection();
            _menuSubject.MenuItems.Clear();
            System.Windows.Forms.MenuItem li = new System.Windows.Forms.MenuItem();
            li.Text = "Очистить";
            _menuSubject.MenuItems.Add(li);
            li = new System.Windows.Forms.MenuItem();
            li.Text = "-";
            _menuSubject.MenuItems.Add(li);
            for (int i = 0; i < Subjects.Count; i++)
            {
                li = new System.Windows.Forms.MenuItem();
                li.Text = Subjects[i].Name;
                _menuSubject.MenuItems.Add(li);
            }
        }

        internal static int GetIdByMenuIndex(int _menuIndex)
        {
            // Indexes 0 and 1 are the fixed item and the separator, and they map to 0. For
            // example, index 4 gives Subjects[2]. Indexes past the end of the list also give 0.
            if (_menuIndex < 2) return 0;
            _menuIndex -= 2;
            if (_menuIndex > Subjects.Count - 1) return 0;
            return Subjects[_menuIndex].Id;
        }
        
        internal static string GetNameById(int _id)
        {
            LoadSubjectCollection();
            _idToFind = _id;
            int i = Subjects.FindIndex(IdEqual);
            if (i == -1)
                return string.Empty;
            else return Subjects[i].Name;
        }

        private static bool IdEqual(Subject _s)
        {
            if (_s.Id == _idToFind)
                return true;
            return false;
        }
    }
}
