// Stand-in for the Ookii.Dialogs.Wpf package, which the NuGet registry reachable here does not serve.
// Hands on to WPF's own folder dialog.
using System.Windows;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }

        public bool UseDescriptionForTitle { get; set; }

        public string SelectedPath { get; set; }

        public bool? ShowDialog(Window owner)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog();
            if (UseDescriptionForTitle)
            {
                dialog.Title = Description;
            }

            bool? result = dialog.ShowDialog(owner);
            SelectedPath = dialog.FolderName;
            return result;
        }
    }
}
