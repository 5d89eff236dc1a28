// Stand-in for the Windows API Code Pack file dialogs (Microsoft.WindowsAPICodePack.Dialogs): only the
// members DropMS calls. It hands on to WPF's own Microsoft.Win32 dialogs; a folder picker is not offered.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }
        public string DisplayName { get; }
        public string ExtensionList { get; }
    }

    public abstract class CommonFileDialog
    {
        private string fileName;
        public string Title { get; set; }
        public string DefaultDirectory { get; set; }
        public List<CommonFileDialogFilter> Filters { get; } = new List<CommonFileDialogFilter>();

        /// <summary>Throws when no file was chosen, as the dialog it stands in for does.</summary>
        public string FileName => fileName ?? throw new System.InvalidOperationException("No file was chosen.");

        protected abstract FileDialog Create();

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = Create();
            dialog.Title = Title;
            dialog.InitialDirectory = DefaultDirectory;
            dialog.Filter = string.Join("|", Filters.Select(f => f.DisplayName + "|" + f.ExtensionList));
            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            fileName = dialog.FileName;
            return CommonFileDialogResult.Ok;
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        protected override FileDialog Create() => new OpenFileDialog();
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        protected override FileDialog Create() => new SaveFileDialog();
    }
}
