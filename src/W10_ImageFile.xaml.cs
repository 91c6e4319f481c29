/*
 * Manages the image database files in the Files folder next to the executable. The list box shows
 * each file with the DB_EXT extension by base name. A new file is made by writing the embedded
 * Data resource under a checked name, and a file is deleted after a confirmation that reports its
 * record count. The selected file opens in the registration window as a modal dialog. The selected
 * index is saved to user settings on each user change and restored on load, and _eventLbx keeps
 * the list rebuild from overwriting it.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SolriRen.Properties;

namespace SolriRen
{
    /// <summary>
    /// W10_ImageFile.xaml の相互作用ロジック
    /// </summary>
    public partial class W10_ImageFile : Window
    {
        /// <summary>
        /// True while ShowLstBox rebuilds the list; Items.Clear raises SelectionChanged with index
        /// -1, which would otherwise save -1 over the remembered selection.
        /// </summary>
        private bool _eventLbx;

        public W10_ImageFile()
        {
            InitializeComponent();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /* メソッド　**********************************************************************************************/

        private void InitializeWindow()
        {
            grdMain.Background = CC.BRS_BG_MAIN;
            gcol0.Background = CC.BRS_BORDER;
            gcol2.Background = CC.BRS_BORDER;
            grow0.Background = CC.BRS_BORDER;
            grow3.Background = CC.BRS_BORDER;
            pageTitle.FontFamily = CC.FNTFAM;

            if (!Directory.Exists(CC.FILES_FOLDER)) Directory.CreateDirectory(CC.FILES_FOLDER);
            ShowLstBox();

            // The default -1 means no selection; an index beyond the current file count is
            // skipped. Setting SelectedIndex here raises SelectionChanged, which enables the
            // buttons and re-saves the index.
            int si = Settings.Default.W10LbxSI;
            if (si < lbxFiles.Items.Count)
            {
                lbxFiles.SelectedIndex = si;
                lbxFiles.ScrollIntoView(lbxFiles.SelectedItem); // Scrollbarに反映
            }
        }
        private void ShowLstBox()
        {
            _eventLbx = true;
            lbxFiles.Items.Clear();
            foreach (string path in Directory.GetFiles(CC.FILES_FOLDER))
            {
                string ext = Path.GetExtension(path);
                // The extension comparison is case-sensitive, so a file ending in ".PDTX" is not
                // listed.
                if (ext == CC.DB_EXT) lbxFiles.Items.Add(Path.GetFileNameWithoutExtension(path));
            }
            _eventLbx = false;
            // Called after the rebuild, when the cleared list has no selection, so Delete and
            // Image start disabled.
            EnableButtons();
        }
        private void EnableButtons()
        {
            bool flg = (0 <= lbxFiles.SelectedIndex);
            btnDelete.IsEnabled = flg;
            btnImage.IsEnabled = flg;
        }
        private void btnCreateFile_Click(object sender, RoutedEventArgs e)
        {
            WcomInputBox wcin = new WcomInputBox("新規作成イメージファイル名", "新規作成するファイル名",
                                                                            string.Empty, -1, -1);
            string filename = string.Empty;
            bool? rslt = wcin.ShowDialog();
            if (rslt == true)
            {
                filename = wcin.Response;
            }
            else return;

            if (CheckNewFileName(filename))
            {
                bool result = true;
                CreateDbFile(filename, out result);
                if (result)
                {
                    CC.ShowMsg("OK", CC.INF);
                    ShowLstBox();
                }
            }
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, each showing its own message: empty
        /// name, invalid characters, the reserved template name, then an existing entry.
        /// Comparisons ignore case, so "data" is rejected, and "photos" is rejected when "Photos"
        /// is listed.
        /// </summary>
        private bool CheckNewFileName(string vname)
        {
            bool result = true;
            const string DB_FILE = CC.DB_FILE_WITHOUT_EXT;
            string tmptext = vname.ToUpper();
            if (tmptext.Length == 0)
            {
                CC.ShowMsg("作成するファイル名を入力してください。", CC.EXC);
                result = false;
            }
            else if (!(CC.CheckNoInvalidFileNameChars(vname)))
            {
                result = false;
            }
            else if (tmptext == DB_FILE.ToUpper())
            {
                CC.ShowMsg("｢" + DB_FILE + "｣をファイル名にすることはできません。", CC.EXC);
                result = false;
            }
            else if (0 < lbxFiles.Items.Count)
            {
                for (int i = 0; i < lbxFiles.Items.Count; i++)
                {
                    if (lbxFiles.Items[i].ToString().ToUpper() == tmptext)
                    {
                        CC.ShowMsg("このファイル名は使用されています。", CC.EXC);
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// result turns false only when writing the template bytes throws; the exception message is
        /// shown to the user.
        /// </summary>
        private void CreateDbFile(string filename, out bool result)
        {
            // 親ファイルをコピーして作成
            result = true;
            try
            {
                string destpath = CC.FILES_FOLDER + filename + CC.DB_EXT;
                byte[] binres = Properties.Resources.Data;
                File.WriteAllBytes(destpath, binres);
            }
            catch (Exception ex)
            {
                CC.ShowMsg(ex.Message, CC.EXC);
                result = false;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbxFiles.SelectedIndex < 0) return;
            string filename = lbxFiles.SelectedItem.ToString();
            string path = CC.FILES_FOLDER + filename + CC.DB_EXT;
            // A file whose count query fails reports 0 and gets the short confirmation.
            int cnt = CountTableRecord(path);
            string msg = string.Empty;
            if (cnt == 0) msg = "[" + filename + "]を削除します。";
            else msg = "[" + filename + "]には "
                                    + cnt.ToString() + " 件のレコードが残っていますが、ファイルを削除しますか？";
            if (CC.MsgCanceled(msg)) return;

            File.Delete(path);
            ShowLstBox();
        }
        /// <summary>
        /// Any failure in the query, such as a missing table, is swallowed and gives 0; COUNT(id)
        /// skips rows with a NULL id.
        /// </summary>
        private int CountTableRecord(string dbpath)
        {
            int ans = 0;
            string cnst = CC.PRE_CNST + dbpath;
            using (SQLiteConnection con = new SQLiteConnection(cnst))
            {
                string sql = "SELECT COUNT(id) FROM " + CC.IMG_TBL;
                using (SQLiteDataAdapter da = new SQLiteDataAdapter(sql, con))
                {
                    DataTable dt = new DataTable();
                    try
                    {
                        da.Fill(dt);
                        if (0 < dt.Rows.Count)
                        {
                            ans = Convert.ToInt32(dt.Rows[0][0]);
                        }
                    }
                    catch
                    {
                        ans = 0;
                    }
                }
            }
            return ans;
        }

        private void btnImage_Click(object sender, RoutedEventArgs e)
        {
            if (lbxFiles.SelectedIndex < 0) return;

            // 選択したDBを開く
            string filename = lbxFiles.SelectedItem.ToString();
            string path = CC.FILES_FOLDER + filename + CC.DB_EXT;

            // 登録画面
            W11_RegisterImage nextpage = new W11_RegisterImage(path);

            // The main grid is grayed for as long as the modal registration window is open and
            // restored once ShowDialog returns.
            grdMain.Background = CC.BRS_BG_HIDE;
            nextpage.ShowDialog();
            grdMain.Background = CC.BRS_BG_MAIN;
        }

        private void lbxFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_eventLbx) return;
            EnableButtons();
            // Saved on every user selection change so the choice survives a restart.
            Settings.Default.W10LbxSI = lbxFiles.SelectedIndex;
            Settings.Default.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Done on Loaded rather than in the constructor, so the controls exist and the shared
            // brushes are used as they stand when the window shows.
            InitializeWindow();
        }
    }
}
