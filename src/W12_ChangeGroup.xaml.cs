/*
 * A small dialog for choosing or typing a group name, in which a combo box of the given groups and
 * a text box stay in step. The caller passes the list, the starting text and an anchor point, and
 * the window is placed and filled once it has loaded. OK stores the trimmed text as Group, while
 * the back button leaves Group empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SolriRen
{
    /// <summary>
    /// W12_ChangeGroup.xaml の相互作用ロジック
    /// </summary>
    public partial class W12_ChangeGroup : Window
    {  
        #region 変数

        /// <summary>
        /// Turned off while the text box sets the combo index, so that change is not copied back
        /// into the text box.
        /// </summary>
        bool _eventCbxGroup = true;

        int _halftop;

        int _right;

        string _group = string.Empty;

        List<string> _lstGroup;

        #endregion

        public W12_ChangeGroup(List<string> lstGroup, string vtext, int right, int halftop)
        {
            InitializeComponent();

            _lstGroup = lstGroup;

            _right = right;
            _halftop = halftop;

            txtGroup.Text = vtext;
        }

        #region プロパティ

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

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _group = txtGroup.Text.Trim();
            DialogResult = true;
        }

        #endregion

        #region コンボボックスイベント

        private void cbxGroup_SIChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_eventCbxGroup && 0 <= cbxGroup.SelectedIndex)
            {
                txtGroup.Text = cbxGroup.SelectedItem.ToString();
            }
        }

        #endregion

        #region テキストボックスイベント

        private void txtGroup_LostFocus(object sender, RoutedEventArgs e)
        {
            _eventCbxGroup = false;
            // Selects the combo entry CC.GetListIndex returns for the trimmed text, and the flag
            // keeps the selection handler from overwriting what the user typed.
            cbxGroup.SelectedIndex = CC.GetListIndex(_lstGroup, txtGroup.Text.Trim());
            _eventCbxGroup = true;
        }

        #endregion

        #region ウィンドウイベント

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeWindow();
        }

        #endregion

        #region メソッド

        private void FillCbxGroup()
        {
            cbxGroup.Items.Clear();

            for (int i = 0; i < _lstGroup.Count; ++i)
            {
                cbxGroup.Items.Add(_lstGroup[i]);
            }
        }

        private void InitializeWindow()
        {
            // Puts the right edge 15 units left of the anchor and centres the window on halftop,
            // so for right 800 and Width 300, Left is 485.
            Left = _right - this.Width - 15.0;
            Top = _halftop - this.Height / 2.0;

            grdMain.Background = CC.BRS_BG_MAIN;

            gcol0.Background
                     = gcol2.Background
                     = grow0.Background
                     = grow3.Background
                     = CC.BRS_BORDER;

            FillCbxGroup();

            txtGroup.Focus();
            txtGroup.SelectAll();
        }

        #endregion
    
    }
}
