/*
 * Lets the user pick a database file from CC.FILES_FOLDER and then a group inside it, or thumbnail
 * mode in place of a group. Choosing a file reads its groups into the combo box, and a file that
 * fails to read can be deleted on the spot. The list index and the checkbox state are saved to the
 * settings on each change and restored on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace SolriRen
{
    /// <summary>
    /// W20_SelectFile.xaml の相互作用ロジック
    /// </summary>
    public partial class W20_SelectFile : Window
    {
        #region 変数

        /// <summary>
        /// True while ShowLstBox refills the list, so the selection handler neither saves an index
        /// nor reads a file during the rebuild.
        /// </summary>
        bool _eventLbx;

        string _filename = string.Empty;

        string _group = string.Empty;

        #endregion

        public W20_SelectFile()
        {
            InitializeComponent();
        }

        #region プロパティ

        public string FileName
        {
            get { return _filename; }
        }

        public string Group
        {
            get { return _group; }
        }

        #endregion

        #region ボタンイベント

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (cbxGroup.Items.Count == 0)
            {
                CC.ShowMsg("このファイルには画像データはありません。", CC.EXC); return;
            }

            // With the checkbox set, Group is CC.STR_THUMB, and otherwise it is the selected combo
            // entry, which may be the all-groups item at index 0.
            if (chkGroup.IsChecked == true)
            {
                _group = CC.STR_THUMB;
            }
            else
            {
                _group = cbxGroup.SelectedItem.ToString();
            }

            _filename = lbxFiles.SelectedItem.ToString();

            DialogResult = true;
        }

        #endregion

        #region チェックボックスイベント

        private void chkGroup_Checked(object sender, RoutedEventArgs e)
        {
            cbxGroup.IsEnabled = false;

            cbxGroup.SelectedIndex = -1;

            Properties.Settings.Default.W20Group = true;
            Properties.Settings.Default.Save();
        }

        private void chkGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            cbxGroup.IsEnabled = true;

            if (0 < cbxGroup.Items.Count)
            {
                cbxGroup.SelectedIndex = 0;
            }

            Properties.Settings.Default.W20Group = false;
            Properties.Settings.Default.Save();
        }

        #endregion

        #region リストボックスイベント

        private void lbxFiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_eventLbx)
            {
                return;
            }

            // Saved on every change, including -1 when the selection is cleared.
            Properties.Settings.Default.W20LbxSI = lbxFiles.SelectedIndex;
            Properties.Settings.Default.Save();

            // Open stays disabled unless a file is selected and its groups were read without the
            // file being deleted or deselected.
            btnOpen.IsEnabled = false;

            if (0 <= lbxFiles.SelectedIndex)
            {
                FillCbxGroup(lbxFiles.SelectedItem.ToString());

                // A failed read may have deleted the file or cleared the selection.
                btnOpen.IsEnabled = (0 <= lbxFiles.SelectedIndex);
            }
        }

        #endregion

        #region ウィンドウイベント

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeWindow();
        }

        #endregion

        #region メソッド

        private void FillCbxGroup(string filename)
        {
            Cursor = Cursors.Wait;
            tblFileCheck.Visibility = Visibility.Visible;
            DoEvents.Go();

            // The combo is refilled from scratch, and when the file has no groups it stays empty,
            // which btnOpen_Click reports as having no image data.
            cbxGroup.Items.Clear();

            string path = CC.FILES_FOLDER + filename + CC.DB_EXT;
            string connString = CC.PRE_CNST + path;
            try
            {
                List<string> lstGroup = CC.GetLstGroup(connString);

                if (0 < lstGroup.Count)
                {
                    // The all-groups item comes first and the file's groups follow, so group i
                    // sits at combo index i+1, and in thumbnail mode nothing is selected.
                    cbxGroup.Items.Add(CC.STR_ALL_GROUP);

                    for (int i = 0; i < lstGroup.Count; ++i)
                    {
                        cbxGroup.Items.Add(lstGroup[i]);
                    }

                    if (chkGroup.IsChecked == true)
                    {
                        cbxGroup.SelectedIndex = -1;
                    }
                    else
                    {
                        cbxGroup.SelectedIndex = 0;
                    }
                }
            }
            catch
            {
                // Any failure to read the groups is treated as a bad file. Confirming deletes it
                // and rebuilds the list, which leaves nothing selected, while cancelling clears
                // the selection, which re-enters the selection handler and stores -1.
                string tx = "選択されたファイルは不良ファイルです。"
                            + CC.NL
                            + "このファイルを削除しますか。";
                if (!CC.MsgCanceled(tx))
                {
                    File.Delete(path);
                    ShowLstBox();
                }
                else
                {
                    lbxFiles.SelectedIndex = -1;
                }
            }

            // Reached on both the success path and the handled failure path, so the wait cursor
            // and notice are removed.
            Cursor = Cursors.Arrow;
            tblFileCheck.Visibility = Visibility.Hidden;
        }

        private void InitializeWindow()
        {
            grdMain.Background = CC.BRS_BG_MAIN;

            gcol0.Background
                    = gcol2.Background
                    = grow0.Background
                    = grow3.Background
                    = CC.BRS_BORDER;

            tblFileCheck.Visibility = Visibility.Hidden;

            pageTitle.FontFamily = CC.FNTFAM;

            if (!Directory.Exists(CC.FILES_FOLDER))
            {
                // Made before ShowLstBox so Directory.GetFiles has a folder to read.
                Directory.CreateDirectory(CC.FILES_FOLDER);
            }
            ShowLstBox();

            int lbxSI = Properties.Settings.Default.W20LbxSI;
            // A stored index beyond the current file count is ignored, and otherwise selecting it
            // runs the selection handler, which reads that file's groups.
            if (lbxSI < lbxFiles.Items.Count)
            {
                lbxFiles.SelectedIndex = lbxSI;
                lbxFiles.ScrollIntoView(lbxFiles.SelectedItem);
            }

            // Restored after the list so the checkbox handlers act on a combo that already holds
            // the groups.
            chkGroup.IsChecked = Properties.Settings.Default.W20Group;          
        }

        private void ShowLstBox()
        {
            lbxFiles.Items.Clear();

            _eventLbx = true;
            foreach (string path in Directory.GetFiles(CC.FILES_FOLDER))
            {
                string ex = Path.GetExtension(path);
                // Lists only files whose extension equals CC.DB_EXT by case-sensitive comparison
                // and whose name without it is not empty.
                if (ex == CC.DB_EXT)
                {
                    string fn = Path.GetFileNameWithoutExtension(path);
                    if (0 < fn.Length)
                    {
                        lbxFiles.Items.Add(fn);
                    }
                }
            }
            _eventLbx = false;

            btnOpen.IsEnabled = (0 <= lbxFiles.SelectedIndex);
        }

        #endregion

    }
}
