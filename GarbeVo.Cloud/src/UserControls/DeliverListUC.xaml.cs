/*
 * Code-behind for a transfer list control with an upload tab and a download tab. Each constructor
 * gets a DeliverListUcVM from ViewModelFactory, sets it as the DataContext, and also gives it to
 * the two context menus stored as the resources "uploadMenu" and "downloadMenu". Image load and
 * unload events are handed to an ImageLoadHelper. Selection changes are copied into the view
 * model's upload or download selection, and a double click opens a finished item's file.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;
using GarbeVo.Cloud.Common;
using GarbeVo.Cloud.Model;
using GarbeVo.Cloud.ViewModelUC;

namespace GarbeVo.Cloud.UserControls
{
    /// <summary>
    /// DeliverListUC.xaml 的交互逻辑
    /// </summary>
    public partial class DeliverListUC : UserControl
    {
        /// <summary>
        /// One helper per control instance handles load and unload for every image in this
        /// control's templates.
        /// </summary>
        private ImageLoadHelper load = new ImageLoadHelper();

        public DeliverListUC()
        {
            InitializeComponent();
            DeliverListUcVM vm = ViewModelFactory.GetViewModel<DeliverListUcVM>(true);
            this.DataContext = vm;

            // A context menu held as a resource sits outside the visual tree, so it does not pick
            // up the control's DataContext and must be given it here. FindResource throws if the
            // key is missing.
            ContextMenu uploadListMenu = this.FindResource("uploadMenu") as ContextMenu;
            uploadListMenu.DataContext = this.DataContext;

            ContextMenu downloadListMenu = this.FindResource("downloadMenu") as ContextMenu;
            downloadListMenu.DataContext = this.DataContext;
        }

        /// <summary>
        /// Does the same setup as the parameterless constructor, but first selects the tab at
        /// defaultIndex, e.g. 1 selects the second tab.
        /// </summary>
        public DeliverListUC(int defaultIndex)
        {
            InitializeComponent();
            DeliverListUcVM vm = ViewModelFactory.GetViewModel<DeliverListUcVM>(true);
            this.DeliverListTab.SelectedIndex = defaultIndex;
            this.DataContext = vm;

            ContextMenu uploadListMenu = this.FindResource("uploadMenu") as ContextMenu;
            uploadListMenu.DataContext = this.DataContext;

            ContextMenu downloadListMenu = this.FindResource("downloadMenu") as ContextMenu;
            downloadListMenu.DataContext = this.DataContext;
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            load.Image_Loaded(sender, e);
        }

        private void Image_Unloaded(object sender, RoutedEventArgs e)
        {
            load.Image_Unloaded(sender, e);
        }

        /// <summary>
        /// Hands the list's selection to the view model for the "cancel selected" commands.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView list = (ListView)sender;
            DeliverListUcVM vm = (DeliverListUcVM)this.DataContext;
            // Copies the current selection into a new collection, so the view model holds a
            // snapshot from this change rather than the live SelectedItems list.
            ObservableCollection<object> items = new ObservableCollection<object>(list.SelectedItems.Cast<object>());
            // Identifies the list by comparing its ItemsSource by reference with UpLoadTaskList;
            // any other list is treated as the download list.
            if (list.ItemsSource == vm.UpLoadTaskList)
                vm.UploadSelectedItems = items;
            else
                vm.DownloadSelectedItems = items;
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any failure here ends in the catch and is shown as a message box: no selected
                // item, an item that is not a TaskFinish, or Process.Start failing.
                string fileName = ((e.Source as ListView).SelectedItems[0] as TaskFinish).FilePath;
                // Process.Start on a file path lets the system open the file with its associated
                // program.
                if (File.Exists(fileName))
                    Process.Start(fileName);
                else
                    MessageBox.Show("文件不存在或已修改!");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
