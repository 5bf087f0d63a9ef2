using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using QuavoLin.Core;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;
using QuavoLin.UI.Models;

namespace QuavoLin.UI.Windows
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : TGWindow
    {
        private const string ProjectFilter = "QuavoLin Project (*.tgm)|*.tgm";

        /// <summary>
        /// The macros of the open project. Every model here is disposed when it leaves the list.
        /// </summary>
        private readonly ObservableCollection<MacroModel> macros = new ObservableCollection<MacroModel>();

        /// <summary>
        /// The project last opened or saved, offered again by the save dialog.
        /// </summary>
        private string currentProjectPath;

        public Main(string projectPath = null)
        {
            InitializeComponent();

            lstMacros.ItemsSource = macros;
            Closed += MainClosed;

            if (!string.IsNullOrEmpty(projectPath)) LoadProject(projectPath);
        }

        #region Macro system
        // The macro-system panel (MacroSettingsViewModel) is set up here.
        #endregion

        #region Project

        /// <summary>
        /// A file that does not load leaves the current macros in place; IOHelper has already
        /// told the user why.
        /// </summary>
        private void LoadProject(string path)
        {
            MacroModel[] loaded = IOHelper.LoadProject(path);
            if (loaded.Length < 1) return;

            foreach (MacroModel macro in macros) macro.Dispose();
            macros.Clear();
            foreach (MacroModel macro in loaded) macros.Add(macro);

            RememberProject(path);
        }

        /// <summary>
        /// Kept in the settings for LoadLastMacroOnStart.
        /// </summary>
        private void RememberProject(string path)
        {
            currentProjectPath = path;
            AppSettings.Settings.LastProjectPath = path;
            Utilities.SaveSettings();
        }

        private void OpenProjectClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Title = "Open Project", Filter = ProjectFilter };
            if (dialog.ShowDialog(this) == true) LoadProject(dialog.FileName);
        }

        private void SaveProjectClick(object sender, RoutedEventArgs e)
        {
            // A project without macros cannot be loaded back.
            if (macros.Count < 1)
            {
                Messenger.New("There is no macro to save.", "Warning", "OK");
                return;
            }

            var dialog = new SaveFileDialog { Title = "Save Project", Filter = ProjectFilter, DefaultExt = ".tgm" };
            if (currentProjectPath != null)
            {
                dialog.InitialDirectory = Path.GetDirectoryName(currentProjectPath);
                dialog.FileName = Path.GetFileName(currentProjectPath);
            }

            if (dialog.ShowDialog(this) == true && IOHelper.SaveProject(dialog.FileName, macros, UIHelper.Version))
                RememberProject(dialog.FileName);
        }

        #endregion

        #region Macros

        private void NewMacroClick(object sender, RoutedEventArgs e)
        {
            var editor = new MacroEditor();
            if (editor.ShowDialog() != true) return;

            macros.Add(editor.Macro);
            lstMacros.SelectedItem = editor.Macro;
        }

        /// <summary>
        /// The editor builds a new model, so the edited one is replaced in place and disposed.
        /// </summary>
        private void EditMacro(MacroModel macro)
        {
            if (macro == null) return;

            var editor = new MacroEditor(macro);
            if (editor.ShowDialog() != true) return;

            macros[macros.IndexOf(macro)] = editor.Macro;
            macro.Dispose();
            lstMacros.SelectedItem = editor.Macro;
        }

        private void EditMacroClick(object sender, RoutedEventArgs e)
        {
            EditMacro(lstMacros.SelectedItem as MacroModel);
        }

        private void MacroDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditMacro((sender as ListViewItem)?.DataContext as MacroModel);
        }

        private void DeleteMacroClick(object sender, RoutedEventArgs e)
        {
            if (!(lstMacros.SelectedItem is MacroModel macro)) return;
            if (!Messenger.New($"Do you want to delete the macro \"{macro.MacroName}\"?", "Delete Macro", "Yes", "No")) return;

            macros.Remove(macro);
            macro.Dispose();
        }

        #endregion

        #region Events

        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            new Settings().ShowDialog();
        }

        private void AboutClick(object sender, RoutedEventArgs e)
        {
            new About().ShowDialog();
        }

        /// <summary>
        /// Main is the program: closing it stops every macro and ends the app.
        /// </summary>
        private void MainClosed(object sender, EventArgs e)
        {
            foreach (MacroModel macro in macros) macro.Dispose();
            Application.Current.Shutdown();
        }

        #endregion
    }
}
