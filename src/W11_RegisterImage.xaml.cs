/*
 * Lets the user pick a folder of JPG and BMP files and register the selected ones into the SQLite
 * table ImgTbl, each row keyed by a group name and a file name, and also regroup or delete rows
 * already stored. Picking files in lbxFiles previews the first one in cvsSource, and picking rows
 * in lvwData loads that row's stored image into cvsDest. _lstData mirrors the registered group and
 * name pairs; FillLvwData rebuilds it and ExistData checks it for duplicates before inserts and
 * updates. InitializeWindow must run first, from Window_Loaded, because it creates _lstGroup and
 * _lstData, which every handler uses. The _eventLbxFiles flag is switched off around bulk list
 * changes so lbxFiles_SelectionChanged does not react to each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Windows.Input;

namespace SolriRen
{
    public partial class W11_RegisterImage : Window
    {
        private const string CM_DT = "udate";
        private const string CM_GP = "fgroup";
        private const string CM_HT = "height";
        private const string CM_ID = "id";
        private const string CM_IM = "fimage";
        private const string CM_NM = "fname";
        private const string CM_RT = "whratio";
        private const string CM_SZ = "fsize";
        private const string CM_WD = "width";

        private const string HD_GP = "グループ";
        private const string HD_NM = "画像ファイル";

        //**************************************************
        //*** Framework methods                          ***
        //**************************************************
        private bool _eventLbxFiles = true;
        /// <summary>
        /// Connection string for every SQLite call here, built once in the constructor from
        /// CC.PRE_CNST and the database path.
        /// </summary>
        private string _cnst = string.Empty;
        private string _dbpath = string.Empty;
        /// <summary>
        /// In-memory copy of the (group, name) pairs in ImgTbl. FillLvwData replaces it on each
        /// reload, and SubstituteGroup edits it in place after a group update so later duplicate
        /// checks see the change.
        /// </summary>
        private List<ImgData> _lstData;
        /// <summary>
        /// Group names shown in cbxGroup. Index 0 is the empty string, which means no group, and
        /// the list is re-sorted after each addition.
        /// </summary>
        private List<string> _lstGroup;

        /// <summary>
        /// Only stores paths here. Nothing is read from the database until Window_Loaded calls
        /// InitializeWindow.
        /// </summary>
        public W11_RegisterImage(string dbpath)
        {
            InitializeComponent();
            _dbpath = dbpath;
            _cnst = CC.PRE_CNST + dbpath;
        }
        /// <summary>
        /// The new group is added only to _lstGroup and the combo box. Nothing is written to the
        /// database here.
        /// </summary>
        private void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            WcomInputBox dlg = new WcomInputBox("グループの追加", "追加するグループ名", string.Empty, -1, -1);

            string ngp = string.Empty;
            string msg = string.Empty;

            if (dlg.ShowDialog() == true)
            {
                ngp = dlg.Response;
            }
            else
            {
                return;
            }
            // The duplicate check runs before the reserved-name check, so a name that is both
            // already listed and reserved gets the duplicate message.
            if (CC.Contains(_lstGroup, ngp))
            {
                CC.ShowMsg("このグループは登録済みです。", CC.EXC);
                return;
            }
            if(ngp == CC.STR_ALL_GROUP)
            {
                msg = "グループ名に「全グループ」は使えません。";
                CC.ShowMsg(msg, CC.EXC);
                return;
            }
            // The list is sorted before the combo is refilled, and the new name is selected
            // afterwards because FillCbxGroup clears the items and with them any selection.
            _lstGroup.Add(ngp);
            _lstGroup.Sort();
            FillCbxGroup();
            cbxGroup.SelectedItem = ngp;
        }
        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            if (lbxFiles.SelectedItems.Count == 0)
            {
                CC.ShowMsg("画像を選択してください。", CC.EXC);
                return;
            }
            if (CC.MsgCanceled("選択された画像を追加します。"))
            {
                return;
            }
            // The initial true is always overwritten, because AddImage assigns result on every
            // path.
            bool addResult = true;
            Cursor = Cursors.Wait;
            // Pumps the dispatcher once so the wait cursor is drawn before the blocking database
            // work starts.
            DoEvents.Go();
            AddImage(out addResult);
            // The list is reloaded only on success. On failure either nothing was inserted or the
            // transaction was rolled back.
            if (addResult)
            {
                FillLvwData();
            }
            Cursor = Cursors.Arrow;
        }
        private void btnAlterGroup_Click(object sender, RoutedEventArgs e)
        {
            if (lvwData.SelectedItems.Count == 0)
            {
                var s = "グループ名変更対象の画像を選択してください。";
                CC.ShowMsg(s, CC.EXC);
                return;
            }
            // AlterGroup sets cnt to the number of rows it updated. If its dialog is canceled, cnt
            // stays 0 and no message or reload happens.
            int cnt = 0;
            AlterGroup(ref cnt);
            if (0 < cnt)
            {
                CC.ShowMsg(cnt.ToString() + "件の変更を実施しました。", CC.INF);
                FillLvwData();
            }
        }
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void btnClearFolder_Click(object sender, RoutedEventArgs e)
        {
            tblFolder.Text = string.Empty;
            // The handler is muted so that clearing the items does not rerun the preview logic.
            // FillLbxFiles resets the count, the Add button and the preview itself.
            _eventLbxFiles = false;
            FillLbxFiles();
            _eventLbxFiles = true ;
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lvwData.SelectedItems.Count == 0)
            {
                CC.ShowMsg("画像を選択してください。", CC.EXC);
                return;
            }
            if (CC.MsgCanceled("選択された画像を削除します。"))
            {
                return;
            }
            // Deletion can stop early on an error, so the list is always reloaded to show what is
            // actually left in the table.
            DeleteFiles();
            FillLvwData();
        }
        private void btnDisSelect_Click(object sender, RoutedEventArgs e)
        {
            DisSelectLbxFiles();
        }
        private void btnFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            // Starts from the last saved folder and falls back to CC.DEF_FLD when that folder no
            // longer exists.
            string dir = Properties.Settings.Default.W11FolderPath;
            if (!Directory.Exists(dir))
            {
                dir = CC.DEF_FLD;
            }
            dlg.SelectedPath = dir;
            dlg.ShowNewFolderButton = false;
            dlg.Description = "フォルダーを選択してください。";

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Both paths are upper-cased, so choosing the same folder with different letter
                // case does not reload the list and keeps the current selection. The setting is
                // still saved either way.
                var currentDir = tblFolder.Text.ToUpper();
                var newDir = CC.DirAdjusted(dlg.SelectedPath);
                tblFolder.Text = newDir;
                Properties.Settings.Default.W11FolderPath = newDir;
                Properties.Settings.Default.Save();
                if (currentDir != newDir.ToUpper())
                {
                    _eventLbxFiles = false;
                    FillLbxFiles();
                    _eventLbxFiles = true;
                    cvsSource.Children.Clear();
                }
            }
        }
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            DoEvents.Go();
            // The handler is off while each item is selected. The preview, count and Add button
            // are set once after the loop instead of once per item.
            _eventLbxFiles = false;
            for (int i = 0; i < lbxFiles.Items.Count; i++)
            {
                ListBoxItem item = (ListBoxItem)lbxFiles.Items[i];
                // File names are plain suffixes of the folder text, so existence is checked by
                // concatenation. Each missing file is deselected and reported with its own message
                // box.
                if (System.IO.File.Exists(tblFolder.Text + item.Content.ToString()))
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                    CC.ShowMsg("[" + item.Content.ToString() + "]は存在しません。", CC.EXC);
                }
            }
            lbxFiles.UpdateLayout();
            lbxFiles.Focus();
            _eventLbxFiles = true;
            var cnt = lbxFiles.SelectedItems.Count;
            if (0 < cnt)
            {
                string path = tblFolder.Text + ((ListBoxItem)lbxFiles.SelectedItems[0]).Content.ToString();
                PutImage2CvsSource(path);
                btnAddImage.IsEnabled = true;
            }
            else
            {
                btnAddImage.IsEnabled = false;
                cvsSource.Children.Clear();
            }
            tblCountSelected.Text = cnt.ToString();
            Cursor = Cursors.Arrow;
        }
        private void lbxFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the event while a bulk change has set the flag to false.
            if(_eventLbxFiles == false)
            {
                return;
            }
            tblCountSelected.Text = lbxFiles.SelectedItems.Count.ToString();
            if (0 < lbxFiles.SelectedItems.Count)
            {
                btnAddImage.IsEnabled = true;
                // Only the first selected file is previewed, however many are selected.
                var path = tblFolder.Text + ((ListBoxItem)lbxFiles.SelectedItems[0]).Content.ToString();
                PutImage2CvsSource(path);
            }
            else
            {
                btnAddImage.IsEnabled = false;
                cvsSource.Children.Clear();
            }
        }
        private void lvwData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (0 < lvwData.SelectedItems.Count)
            {
                EnableButtons(true);
                // The image is read back from the database by group and name. A null result means
                // no matching row, and then the preview is left unchanged.
                var buf = GetImageByteFromDb((ImgData)lvwData.SelectedItems[0]);
                if (null != buf)
                {
                    PutImage2CvsDest(buf);
                }
            }
            else
            {
                EnableButtons(false);
                cvsDest.Children.Clear();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeWindow();
        }
        /// <summary>
        /// One registered row as shown in lvwData. Group and file name together identify the row in
        /// every SQL statement here.
        /// </summary>
        private class ImgData
        {
            public string Group { get; set; }
            public string FName { get; set; }
        }
        //**************************************************
        //*** Original methods                           ***
        //**************************************************
        private bool ExistData(string group, string fname)
        {
            // Compares against the cached _lstData, not the database, ignoring case on both
            // fields. For example, ("", "A.JPG") matches a stored ("", "a.jpg"), while ("x",
            // "a.jpg") does not.
            for (int k = 0; k < _lstData.Count; k++)
            {
                var buf1 = fname.ToUpper();
                var buf2 = _lstData[k].FName.ToUpper();
                if (buf1 != buf2)
                {
                    continue;
                }
                buf1 = group.ToUpper();
                buf2 = _lstData[k].Group.ToUpper();
                if (buf1 == buf2)
                {
                    return true;
                }
            }
            return false;
        }
        private byte[] GetImageByte(string fpath)
        {
            byte[] buf;
            using (FileStream fst = new FileStream(fpath, FileMode.OpenOrCreate, FileAccess.Read))
            {
                // The buffer is sized to the whole file and filled with a single Read call, so the
                // entire file becomes the stored blob.
                buf = new byte[fst.Length];
                fst.Read(buf, 0, Convert.ToInt32(fst.Length));
                fst.Close();
            }
            return buf;
        }
        private byte[] GetImageByteFromDb(ImgData idata)
        {
            byte[] buf = null;
            // DataAdapter.Fill opens and closes the connection itself, so there is no explicit
            // Open here.
            using (SQLiteConnection cnn = new SQLiteConnection(_cnst))
            {
                string sql = "SELECT fimage FROM ImgTbl WHERE fgroup = @grp AND fname = @name";
                using (SQLiteDataAdapter adp = new SQLiteDataAdapter(sql, cnn))
                {
                    adp.SelectCommand.Parameters.AddWithValue("@grp", idata.Group);
                    adp.SelectCommand.Parameters.AddWithValue("@name", idata.FName);
                    using (DataTable dtb =  new DataTable())
                    {
                        adp.Fill(dtb);
                        if (0 < dtb.Rows.Count)
                        {
                            // Takes the fimage column of the first matching row. The cast assumes
                            // the column holds a blob.
                            buf = (byte[])dtb.Rows[0][0];
                        }
                    }
                }
            }
            return buf;
        }
        private void AddImage(out bool result)
        {
            // First pass: if any selected file is missing, the method returns with result false
            // before the database is touched, so nothing from the batch is inserted.
            List<string> lfname = new List<string>();
            string dir = CC.DirAdjusted(tblFolder.Text);
            foreach (ListBoxItem item in lbxFiles.SelectedItems)
            {
                if (!System.IO.File.Exists(tblFolder.Text + item.Content.ToString()))
                {
                    CC.ShowMsg("[" + item.Content.ToString() + "]は存在しません。", CC.EXC);
                    result = false;
                    return;
                }
                lfname.Add(item.Content.ToString());
            }
            int cnt = 0;
            using (SQLiteConnection cnn = new SQLiteConnection(_cnst))
            {
                cnn.Open();
                result = true;
                // All inserts share one transaction, which is committed only if every attempted
                // insert succeeds.
                SQLiteTransaction transaction = cnn.BeginTransaction();
                string grp = string.Empty;
                // With no group chosen, rows are stored under the empty group.
                if (0 <= cbxGroup.SelectedIndex)
                {
                    grp = cbxGroup.SelectedItem.ToString();
                }
                for (int i = 0; i < lfname.Count; i++)
                {
                    // A pair already registered is reported and skipped, but it does not fail the
                    // batch.
                    if (ExistData(grp, lfname[i]))
                    {
                        var msg = "[" + grp + "]-[" + lfname[i] + "] の組み合わせは登録済みです。";
                        CC.ShowMsg(msg, CC.EXC);
                        continue;
                    }
                    string sql = "INSERT INTO ImgTbl (fgroup, fname, udate, fsize, width, height, whratio, fimage) "
                                                    +"VALUES(@grp, @name, @date, @size, @w, @h, @ratio, @img)";
                    int wt = 0;
                    int ht = 0;
                    double rt = 0;
                    try
                    {
                        string fname = dir + lfname[i];
                        // The last-write time is stored as text in the local culture's default
                        // format.
                        var date = File.GetLastWriteTime(fname).ToString();
                        FileInfo fi = new FileInfo(fname);
                        // Size is in thousands of bytes using integer division. For example, 2,499
                        // bytes gives 2.
                        int size = (int)(fi.Length / 1000);
                        using (FileStream fst = System.IO.File.OpenRead(fname))
                        {
                            // The image is opened only to read its dimensions, with embedded color
                            // management and image-data validation turned off.
                            using (System.Drawing.Image img = System.Drawing.Image.FromStream(fst, false, false))
                            {
                                wt = img.Width;
                                ht = img.Height;
                                // The ratio is width over height. For example, 1920×1080 gives
                                // about 1.778, and a zero height stores 0.
                                rt = (ht == 0) ? 0 : (double)wt / ht;
                            }
                        }
                        using (SQLiteCommand cmd = new SQLiteCommand(sql, cnn))
                        {
                            cmd.Parameters.AddWithValue("@grp", grp);
                            cmd.Parameters.AddWithValue("@name", lfname[i]);
                            cmd.Parameters.AddWithValue("@date", date);
                            cmd.Parameters.AddWithValue("@size", size);
                            cmd.Parameters.AddWithValue("@w", wt);
                            cmd.Parameters.AddWithValue("@h", ht);
                            cmd.Parameters.AddWithValue("@ratio", rt);
                            // The file is read a second time here, in full, as the stored blob.
                            cmd.Parameters.AddWithValue("@img", GetImageByte(fname));
                            cmd.ExecuteNonQuery();
                        }
                        cnt = cnt + 1;
                    }
                    catch (Exception ex)
                    {
                        // The rollback undoes every row inserted earlier in the batch. The message
                        // uses a 1-based position in the selection, and the loop stops at this
                        // file.
                        transaction.Rollback();
                        var s = (i + 1).ToString() + "番目のファイルでエラーが発生しました。" + CC.NL + ex.Message;
                        CC.ShowMsg(s, CC.EXC);
                        result = false;
                        break;
                    }
                }
                // The success message counts only inserted rows. Skipped duplicates are not
                // included, and with none inserted no message is shown.
                if (result)
                {
                    transaction.Commit();
                    if (0 < cnt)
                    {
                        var s = cnt.ToString() + "件の画像を登録しました。";
                        CC.ShowMsg(s, CC.INF);
                    }
                }
                cnn.Close();
            }
        }
        private void AlterGroup(ref int vcount)
        {
            string ngp = string.Empty;
            // Places the dialog at this window's right edge, halfway down.
            int l = (int)(this.Left + this.Width);
            int t = (int)(this.Top + this.Height / 2);
            string name = ((ImgData)lvwData.SelectedItems[0]).FName;
            // The dialog gets the first selected file name without its last extension. For
            // example, "photo.01.jpg" becomes "photo.01".
            var idx = name.LastIndexOf('.');
            name = name.Substring(0, idx);
            W12_ChangeGroup dlg = new W12_ChangeGroup(_lstGroup, name, l, t);
            // The main grid is dimmed while the modal dialog is open and restored on both the OK
            // and cancel paths.
            grdMain.Background = CC.BRS_BG_HIDE;
            if (dlg.ShowDialog() == true)
            {
                ngp = dlg.Group;
            }
            else
            {
                grdMain.Background = CC.BRS_BG_MAIN;
                return;
            }
            grdMain.Background = CC.BRS_BG_MAIN;
            // A group typed in the dialog that is not listed yet is added to the list and the
            // combo box.
            if (!CC.Contains(_lstGroup, ngp))
            {
                _lstGroup.Add(ngp);
                _lstGroup.Sort();
                FillCbxGroup();
            }

            var cnt = 0;
            using (SQLiteConnection cnn = new SQLiteConnection(_cnst))
            {
                cnn.Open();
                for (int i = 0; i < lvwData.SelectedItems.Count; i++)
                {
                    var data = (ImgData)lvwData.SelectedItems[i];
                    string ogp = data.Group;
                    string fnm = data.FName;
                    // A row is skipped if the target pair already exists. That includes moving a
                    // row to its own group, so such a row is not counted.
                    if (!ExistData(ngp, fnm))
                    {
                        // Each update runs on its own with no transaction, so rows changed before
                        // a failure stay changed.
                        string sql = "UPDATE ImgTbl SET fgroup = @ngp WHERE fgroup = @ogp AND fname = @name";
                        using (SQLiteCommand cmd = new SQLiteCommand(sql, cnn))
                        {
                            cmd.Parameters.AddWithValue("@ngp", ngp);
                            cmd.Parameters.AddWithValue("@ogp", ogp);
                            cmd.Parameters.AddWithValue("@name", fnm);
                            try
                            {
                                cmd.ExecuteNonQuery();
                                // Keeps _lstData in step with the database. If two selected rows
                                // share a name in different groups and both move to the same new
                                // group, the first is updated and the second is then skipped by
                                // ExistData.
                                SubstituteGroup(ogp, ngp, fnm);
                                cnt++;
                            }
                            catch (Exception ex)
                            {
                                // A failed row is reported and not counted in vcount; the rest are
                                // not tried.
                                var s = "[" + ogp + "]-[" + fnm + "] のグループ変更でエラーが発生しました。" + CC.NL + ex.Message;
                                CC.ShowMsg(s, CC.EXC);
                                break;
                            }
                        }
                    }
                }
                cnn.Close();
            }
            // Only reached after the dialog is confirmed. It reports the rows actually updated.
            vcount = cnt;
        }
        private void DeleteFiles()
        {
            using (SQLiteConnection cnn = new SQLiteConnection(_cnst))
            {
                cnn.Open();
                // Each selected row is deleted by its own statement with no transaction. On the
                // first error the loop stops, and earlier deletions remain.
                for (int i = 0; i < lvwData.SelectedItems.Count; i++)
                {
                    var data = (ImgData)lvwData.SelectedItems[i];
                    string grp = data.Group;
                    string fnm = data.FName;
                    string sql = "DELETE FROM ImgTbl WHERE fgroup = @grp AND fname = @name";
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, cnn))
                    {
                        cmd.Parameters.AddWithValue("@grp", grp);
                        cmd.Parameters.AddWithValue("@name", fnm);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            var s = "[" + grp + "]-[" + fnm + "] の削除でエラーが発生しました。" + CC.NL + ex.Message;
                            CC.ShowMsg(s, CC.EXC);
                            break;
                        }
                    }
                }
                cnn.Close();
            }
        }
        private void DisSelectLbxFiles()
        {
            // Selection changes are muted, so the count, the Add button and the preview are reset
            // here directly.
            _eventLbxFiles = false;
            for (int i = 0; i < lbxFiles.Items.Count; i++)
            {
                ListBoxItem item = (ListBoxItem)lbxFiles.Items[i];
                item.IsSelected = false;
            }
            btnAddImage.IsEnabled = false;
            cvsSource.Children.Clear();
            tblCountSelected.Text = "0";
            _eventLbxFiles = true;
        }
        private void EnableButtons(bool enable)
        {
            btnDelete.IsEnabled = enable;
            btnAlterGroup.IsEnabled = enable;
        }
        private void FillCbxGroup()
        {
            // Rebuilds the items from _lstGroup, including the empty first entry, which also
            // clears the current selection.
            cbxGroup.Items.Clear();
            if (0 < _lstGroup.Count)
            {
                for (int i = 0; i < _lstGroup.Count; i++)
                {
                    cbxGroup.Items.Add(_lstGroup[i]);
                }
            }
        }
        private void FillLbxFiles()
        {
            lbxFiles.Items.Clear();
            btnAddImage.IsEnabled = false;
            tblCountSelected.Text = "0";
            cvsSource.Children.Clear();

            // An empty folder text means no folder, so the list stays empty.
            string dir = tblFolder.Text;
            if (dir.Length == 0)
            {
                tblCountAll.Text = "0";
                return;
            }

            // Only the top level of the folder is listed, and only .jpg and .bmp files in any
            // letter case, so for example .jpeg is left out.
            foreach (string f in System.IO.Directory.GetFiles(dir))
            {
                string ext = System.IO.Path.GetExtension(f).TrimStart('.').ToUpper();
                if (ext == "JPG" ||  ext == "BMP")
                {
                    ListBoxItem item = new ListBoxItem();
                    // Shows the path with the folder text removed. For example, folder "C:\img\"
                    // and file "C:\img\a.jpg" give "a.jpg". This relies on the folder text being
                    // the exact prefix that GetFiles returns.
                    item.Content = f.Substring(dir.Length);
                    lbxFiles.Items.Add(item);
                }
            }
            int cnt = lbxFiles.Items.Count;
            tblCountAll.Text = cnt.ToString();
            if (0 < cnt)
            {
                lbxFiles.ScrollIntoView(lbxFiles.Items[0]);
            }
        }
        private void FillLvwData()
        {
            lvwData.Items.Clear();
            // A fresh list is built on every reload, so _lstData always matches the rows just
            // read, ordered by group and then name.
            _lstData = new List<ImgData>();
            using (SQLiteConnection cnn = new SQLiteConnection(_cnst))
            {
                string sql = "SELECT fgroup, fname FROM ImgTbl ORDER BY fgroup, fname";
                using (SQLiteDataAdapter adp = new SQLiteDataAdapter(sql, cnn))
                {
                    DataTable dtb = new DataTable();
                    adp.Fill(dtb);
                    if (0 < dtb.Rows.Count)
                    {
                        for (int i = 0; i < dtb.Rows.Count; i++)
                        {
                            DataRow row1 = dtb.Rows[i];
                            ImgData data = new ImgData();
                            data.Group = row1[0].ToString();
                            data.FName  = row1[1].ToString();
                            _lstData.Add(data);
                            lvwData.Items.Add(data);
                        }
                    }
                    // The registered count comes from the query result, so it is 0 for an empty
                    // table.
                    tblCountRegistered.Text = dtb.Rows.Count.ToString();
                }
            }
        }
        private void InitializeWindow()
        {
            grdMain.Background = CC.BRS_BG_MAIN;
            gcol0.Background = CC.BRS_BORDER;
            gcol2.Background = CC.BRS_BORDER;
            grow0.Background = CC.BRS_BORDER;
            grow3.Background = CC.BRS_BORDER;
            tblCountSelected.Text = "0";
            tblCountAll.Text = "0";
            tblCountRegistered.Text = "0";

            pageTitle.FontFamily = CC.FNTFAM;
            btnAddImage.IsEnabled = false;
            EnableButtons(false);
            // The order matters. The group list must exist before FillCbxGroup reads it, and
            // FillLvwData creates _lstData before any handler can use it.
            PutGroup2ListInitially();
            FillLvwData();
            FillCbxGroup();
        }
        private void PutGroup2ListInitially()
        {
            _lstGroup = new List<string>();
            // The empty entry always comes first. Empty names from the database are dropped below,
            // so it appears only once.
            _lstGroup.Add(string.Empty);
            List<string> tmp = CC.GetLstGroup(_cnst);
            for (int i = 0; i < tmp.Count; i++)
            {
                if (0 < tmp[i].Length)
                {
                    _lstGroup.Add(tmp[i]);
                }
            }
        }
        private void PutImage2CvsDest(byte[] imgbyte)
        {
            cvsDest.Children.Clear();
            using (MemoryStream mst = new MemoryStream(imgbyte))
            {
                mst.Seek(0, SeekOrigin.Begin);
                BitmapImage bmpi = new BitmapImage();
                bmpi.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the bitmap stays usable after
                // the memory stream is disposed at the end of the using block.
                bmpi.CacheOption = BitmapCacheOption.OnLoad;
                bmpi.StreamSource = mst;
                bmpi.EndInit();

                Image im = new Image();
                im.Width = cvsDest.Width;
                im.Height = cvsDest.Height;
                im.Stretch = Stretch.Uniform;
                im.Source = bmpi;
                cvsDest.Children.Add(im);
            }
        }
        private void PutImage2CvsSource(string path)
        {
            cvsSource.Children.Clear();
            // A file that vanished after listing is reported, and the whole file selection is
            // cleared.
            if (!System.IO.File.Exists(path))
            {
                string fname = System.IO.Path.GetFileName(path);
                CC.ShowMsg("[" + fname + "]は存在しません。", CC.EXC);
                DisSelectLbxFiles();
                return;
            }
            // The file is read fully into memory, and WriteableBitmap copies the decoded pixels,
            // so the file on disk is not kept open.
            using (MemoryStream mst = new MemoryStream(System.IO.File.ReadAllBytes(path)))
            {
                BitmapFrame btm = BitmapFrame.Create(mst);
                WriteableBitmap wrb = new WriteableBitmap(btm);
                mst.Close();
                Image im = new Image();
                im.Width = cvsSource.Width;
                im.Height = cvsSource.Height;
                im.Stretch = Stretch.Uniform;
                im.Source = wrb;
                cvsSource.Children.Add(im);
            }
        }
        private void SubstituteGroup(string oldgp, string newgp, string fname)
        {
            // Matches case-sensitively, unlike ExistData, using the exact values that came from
            // the selected row.
            IEnumerable<ImgData> srcs = _lstData
                .Where(n => n.Group == oldgp && n.FName == fname);
            foreach (ImgData o  in srcs)
            {
                o.Group = newgp;
            }
        }
    }
    public class DoEvents
    {
        /// <summary>
        /// Processes pending dispatcher work, such as a cursor change, before returning. It runs a
        /// nested frame that ends when the Background-priority callback runs, which happens only
        /// after higher-priority queued work.
        /// </summary>
        public static void Go()
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperation op = Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                exitFrameCallback, frame);
            Dispatcher.PushFrame(frame);
            // If the frame ended some other way, the queued callback is aborted so it cannot stop
            // a later frame.
            if (op.Status != DispatcherOperationStatus.Completed)
            {
                op.Abort();
            }
        }

        /// <summary>
        /// A single cached delegate is reused on every call instead of being created each time.
        /// </summary>
        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);
        private static object ExitFrame(object state)
        {
            ((DispatcherFrame)state).Continue = false;
            return null;
        }
    }
}
