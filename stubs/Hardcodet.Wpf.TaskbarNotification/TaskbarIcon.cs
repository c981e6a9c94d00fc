// Stand-in for the TaskbarIcon of Hardcodet.NotifyIcon.Wpf, a package that no registry here serves.
// It hands the tray icon on to H.NotifyIcon.Wpf's TaskbarIcon, which does the same work.
using System.Windows.Media;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// An icon made in code, outside a visual tree, shows only once it is created, so setting
        /// the image creates it. Efficiency mode stays off, since the program's windows are shown.
        /// </summary>
        public new ImageSource IconSource
        {
            get { return base.IconSource; }
            set
            {
                base.IconSource = value;
                ForceCreate(false);
            }
        }
    }
}
