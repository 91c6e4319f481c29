/*
 * Shared static constants and helpers for the image viewer: screen and brush values, the database
 * file extension, table and column names, the connection-string prefix and the Files folder path,
 * plus user-facing helpers. The helpers map colors to names and back, list distinct groups from a
 * database, decode stored bytes into bitmaps, save JPEG files, check names for invalid file-name
 * characters, do case-insensitive list lookups and show message boxes. Every message box uses
 * MSG_TTL as its caption, and the EXC or INF mode passed to ShowMsg picks the icon.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.IO;
using System.Windows.Controls;

namespace SolriRen
{
    public class CC
    {
        public static int SCR_HOR;
        public static int SCR_VER;
        public static readonly System.Windows.Media.Brush BRS_BORDER = new SolidColorBrush(Colors.Goldenrod);
        public static readonly System.Windows.Media.Brush BRS_BG_HIDE = new SolidColorBrush(Colors.Gray);
        /// <summary>
        /// Mutable main background brush that windows assign to their main grid and restore after a
        /// modal child closes; as a static reference field it is null until assigned.
        /// </summary>
        public static SolidColorBrush BRS_BG_MAIN;

        /// <summary>
        /// Holds the same seven colors that the CLR_ names and GetColor map, so a color picked from
        /// this array round-trips through GetColorString and GetColor.
        /// </summary>
        public static readonly Color[] COLOR_ARRAY = {Colors.Navy, Colors.Red, Colors.Green, Colors.Maroon,
                                                                        Colors.Brown, Colors.Purple, Colors.Black };
        public static readonly FontFamily FNTFAM = new FontFamily("Meiryo");

        public const int GAP_SEP = 8;
        public const int HT_SML = 130;
        public const int WD_SML1 = 188;
        public const int WD_SML2 = 90;
        public const int WIN_TOP = 2;

        public const string DB_EXT = ".pdtx";
        public const string DB_FILE_WITHOUT_EXT = "Data";
        /// <summary>
        /// Built from the directory of the running executable: for an executable at C:\App\x.exe
        /// this is C:\App\Files\, ending in a backslash so a file name can be appended directly.
        /// </summary>
        public static readonly string FILES_FOLDER = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0])
                                                                + "\\Files" + "\\";
        public static readonly string NL = Environment.NewLine;
        public const string STR_THUMB = "NtKhumIbnaRilclMikGingtmKoSn";
        public const string STR_ALL_GROUP = "全グループ";

        public const MessageBoxResult MRSLT_OK = MessageBoxResult.OK;
        public const MessageBoxResult MRSLT_CANCEL = MessageBoxResult.Cancel;
        public const System.Windows.Forms.DialogResult RSLT_OK
            = System.Windows.Forms.DialogResult.OK;

        public const string CLR_NVY = "Navy";
        public const string CLR_RED = "Red";
        public const string CLR_GRN = "Green";
        public const string CLR_MRN = "Maroon";
        public const string CLR_BRN = "Brown";
        public const string CLR_PPL = "Purple";
        public const string CLR_BLK = "Black";

        public const string DEF_FLD = "C:\\";  // 初期表示
        public const string IMG_TBL = "ImgTbl";
        /// <summary>
        /// Prefix for SQLite connection strings; the database file path is appended directly after
        /// "Data Source=".
        /// </summary>
        public const string PRE_CNST = "New=False;Compress=False;Synchronous=Off;UTF8Encoding=True;" +
                                                                                "Version=3;Data Source=";
        /// <summary>
        /// Column names of IMG_TBL, used when building SQL text.
        /// </summary>
        public const string CM_ID = "id";
        public const string CM_GP = "fgroup";
        public const string CM_NM = "fname";
        public const string CM_DT = "udate";
        public const string CM_IM = "fimage";
        public const string CM_SZ = "fsize";
        public const string CM_WD = "width";
        public const string CM_HT = "height";
        public const string CM_RT = "whratio";

        private const MessageBoxButton BTN_OK = MessageBoxButton.OK;
        private const MessageBoxButton BTN_OKCANCEL = MessageBoxButton.OKCancel;
        private const MessageBoxImage ICON_EXC = MessageBoxImage.Exclamation;
        private const MessageBoxImage ICON_QTN = MessageBoxImage.Question;
        private const MessageBoxImage ICON_INF = MessageBoxImage.Asterisk;
        public const string MSG_TTL = "MyViewerEx"; // Message Title
        public const string INF = "INF";
        public const string EXC = "EXC";

        /// <summary>
        /// Name matching is exact and case-sensitive, so "navy" or any unknown name falls to the
        /// default and yields Black.
        /// </summary>
        public static Color GetColor(string vcolorName)
        {
            switch (vcolorName)
            {
                case CLR_BLK: return Colors.Black;
                case CLR_BRN: return Colors.Brown;
                case CLR_GRN: return Colors.Green;
                case CLR_MRN: return Colors.Maroon;
                case CLR_NVY: return Colors.Navy;
                case CLR_PPL: return Colors.Purple;
                case CLR_RED: return Colors.Red;
                default: return Colors.Black;
            }
        }
        /// <summary>
        /// Fill opens and closes the connection itself, so no explicit Open is needed; a table with
        /// no rows gives an empty list, and a NULL group becomes an empty string through ToString.
        /// </summary>
        public static List<string> GetLstGroup(string cnst)
        {
            List<string> lstGrp = new List<string>();
            using (SQLiteConnection con = new SQLiteConnection(cnst))
            {
                string sql = "SELECT DISTINCT " + CC.CM_GP + " FROM " + CC.IMG_TBL + " ORDER BY " + CC.CM_GP;
                using (SQLiteDataAdapter da = new SQLiteDataAdapter(sql, con))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    if (0 < dt.Rows.Count)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            lstGrp.Add(dt.Rows[i][0].ToString());
                        }
                    }
                }
            }
            return lstGrp;
        }
        /// <summary>
        /// Inverse of GetColor; any color outside the seven known ones maps to "Black".
        /// </summary>
        public static string GetColorString(Color vcolor)
        {
            if (vcolor == Colors.Black) return CLR_BLK;
            if (vcolor == Colors.Brown) return CLR_BRN;
            if (vcolor == Colors.Green) return CLR_GRN;
            if (vcolor == Colors.Maroon) return CLR_MRN;
            if (vcolor == Colors.Navy) return CLR_NVY;
            if (vcolor == Colors.Purple) return CLR_PPL;
            if (vcolor == Colors.Red) return CLR_RED;
            return CLR_BLK;
        }
        /// <summary>
        /// OnLoad caching decodes the whole image during EndInit, which is what lets the stream be
        /// disposed before the bitmap is used.
        /// </summary>
        public static BitmapImage GetBitmapImageFromByteArray(byte[] barray)
        {
            BitmapImage bi = new BitmapImage();
            using (MemoryStream stream = new MemoryStream(barray))
            {
                stream.Seek(0, SeekOrigin.Begin);
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = stream;
                bi.EndInit();
            }
            return bi;
        }
        /// <summary>
        /// Each invalid character found is listed once, in the order of GetInvalidFileNameChars
        /// rather than its order in the text, followed by a space; the user sees the list in a
        /// warning and the method returns false.
        /// </summary>
        public static bool CheckNoInvalidFileNameChars(string vtext)
        {
            List<string> lstchs = new List<string>();
            char[] ivcs = System.IO.Path.GetInvalidFileNameChars();
            foreach (char item in ivcs)
            {
                if (vtext.Contains(item.ToString()))
                {
                    lstchs.Add(item.ToString()); // 禁則文字をリストに追加
                }
            }
            if (lstchs.Count > 0)
            {
                // リスト表示
                string strch = string.Empty;
                for (int i = 0; i < lstchs.Count; i++)
                {
                    strch += lstchs[i] + " ";
                }
                ShowMsg(strch + NL + "を含む文字列は使用できません。", CC.EXC);
                return false;
            }
            return true;
        }
        /// <summary>
        /// MessageBox.Show blocks, so the WinForms text box stays red exactly while the warning is
        /// open and is reset to the system window color once it is dismissed.
        /// </summary>
        public static bool CheckNoInvalidFileNameChars(
                                              System.Windows.Forms.TextBox vtb, string vtext)
        {
            List<string> lstchs = new List<string>();
            char[] ivcs = System.IO.Path.GetInvalidFileNameChars();
            foreach (char item in ivcs)
            {
                if (vtext.Contains(item.ToString()))
                {
                    lstchs.Add(item.ToString()); // 禁則文字をリストに追加
                }
            }
            if (lstchs.Count > 0)
            {
                // リスト表示
                string strch = string.Empty;
                for (int i = 0; i < lstchs.Count; i++)
                {
                    strch += lstchs[i] + " ";
                }
                vtb.BackColor = System.Drawing.Color.Red;
                ShowMsg(strch + NL + "を含む文字列は使用できません。", EXC);
                vtb.BackColor = System.Drawing.SystemColors.Window;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Case-insensitive comparison through ToUpper; an empty list returns false without
        /// touching vtext. Example: list {"Cat"} with "CAT" returns true.
        /// </summary>
        public static bool Contains(List<string> list, string vtext)
        {
            bool ans = false;
            if (0 < list.Count)
            {
                string tmptext = vtext.ToUpper();
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].ToUpper() == tmptext)
                    {
                        // 見つかった時
                        ans = true;
                        break;
                    }
                }
            }
            return ans;
        }
        /// <summary>
        /// Returns true only when the user picks Cancel; closing an OK/Cancel message box without a
        /// choice also reports Cancel.
        /// </summary>
        public static bool MsgCanceled(string msg)
        {
            if (MessageBox.Show(msg, MSG_TTL, BTN_OKCANCEL, ICON_QTN) == MRSLT_CANCEL)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// defCancel chooses whether Cancel or OK is the default result, so a careless Enter press
        /// either aborts or proceeds.
        /// </summary>
        public static bool MsgCanceled(string msg, bool defCancel)
        {
            if (defCancel)
            {
                if (MessageBox.Show(msg, MSG_TTL, BTN_OKCANCEL, ICON_QTN, MRSLT_CANCEL) == MRSLT_CANCEL)
                {
                    return true;
                }
                return false;
            }
            if (MessageBox.Show(msg, MSG_TTL, BTN_OKCANCEL, ICON_QTN, MRSLT_OK) == MRSLT_CANCEL)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same case-insensitive search as Contains, returning the first matching index or -1.
        /// Example: list {"Cat","Dog"} with "dog" returns 1.
        /// </summary>
        public static int GetListIndex(List<string> list, string vtext)
        {
            int ans = -1;
            if (0 < list.Count)
            {
                string tmptext = vtext.ToUpper();
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].ToUpper() == tmptext)
                    {
                        // 見つかった時
                        ans = i;
                        break;
                    }
                }
            }
            return ans;
        }
        /// <summary>
        /// Wraps the text in single quotes for use as an SQL literal: "abc" becomes 'abc'.
        /// </summary>
        public static string Apo(string item)
        {
            return "'" + item + "'";
        }
        /// <summary>
        /// Appends a trailing backslash only when missing: "C:\Files" becomes "C:\Files\", while
        /// "C:\Files\" is returned unchanged.
        /// </summary>
        public static string DirAdjusted(string vdir)
        {
            string tmp = vdir;
            if (!tmp.EndsWith("\\")) tmp += "\\";
            return tmp;
        }

        /// <summary>
        /// Failures are returned in errmsg instead of thrown; an empty errmsg means the file was
        /// written. FileMode.Create overwrites an existing file.
        /// </summary>
        public static void SaveAsJpgFile(BitmapImage bi, string destpath, out string errmsg)
        {
            errmsg = string.Empty;
            try
            {
                JpegBitmapEncoder enc = new JpegBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bi));
                using (System.IO.FileStream stream
                                                   = new System.IO.FileStream(destpath, System.IO.FileMode.Create))
                {
                    enc.Save(stream);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
            }
        }
        /// <summary>
        /// Decoding happens before the try block in the other overload, so a decode exception
        /// reaches the caller instead of errmsg.
        /// </summary>
        public static void SaveAsJpgFile(byte[] barray, string destpath, out string errmsg)
        {
            errmsg = string.Empty;
            BitmapImage bi = GetBitmapImageFromByteArray(barray);

            SaveAsJpgFile(bi, destpath, out errmsg);
        }

        /// <summary>
        /// Only EXC gives the exclamation icon; INF or any other mode gives the information icon.
        /// </summary>
        public static void ShowMsg(string vmsg, string vmode)
        {
            if (vmode == EXC)
                MessageBox.Show(vmsg, MSG_TTL, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else
                MessageBox.Show(vmsg, MSG_TTL, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
