/*
 * Runs the search page, which shows either a tag list or paged magazine or article search results
 * in the single list lstSearchList. m_QueryType picks the mode: 1 is magazines, 2 is articles, 3
 * is tags. Query and the paging buttons go through PageBind, which starts objSearch.Load;
 * objSearch_OnCompleteEvent then updates the page count, the app bar and the empty-result tip. The
 * tag list is fetched on every arrival. Keyword, page position and mode are saved under the
 * Key_Query_Arr prefix when navigating forward and restored on return. App bar buttons 0 to 3 are
 * previous, magazine search, article search and next.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using QUAVERIA.Phone.BLLib.Data;
using QUAVERIA.Phone.BLLib.DataModel;
using Assist.Ctrl;

namespace QUAVERIA.Phone.Phone7Client
{
	public partial class Search : PhoneApplicationPage
	{
		/// <summary>
		/// Page size passed to objSearch.Load; a page index n asks for rows of the zero-based page
		/// n-1.
		/// </summary>
		private const int MagListPageRowCount = 20;

        // 当前查询的关键字
		private string m_keyword;
		/// <summary>
		/// One search object is reused for every query, so its single completion handler serves all
		/// pages and modes.
		/// </summary>
		private QUAVERIA.Phone.BLLib.Data.Search objSearch;
		private List<string> lstStringTag;
		private ObservableCollection<Magazine> MagModelList;
        //当前查询的类型 1：杂志  2：文章  3：标签
        private int m_QueryType = 3;
        // 当前要显示的杂志位置位置  一页最多显示MagListPageRowCount本 
        private int CurrentPageIndex = 1;
        // 杂志总页数
        private int PageCount = 1;

		/// <summary>
		/// The handler is attached here only, so each objSearch.Load reports through
		/// objSearch_OnCompleteEvent.
		/// </summary>
		public Search(){
			this.InitializeComponent();
			this.objSearch = new QUAVERIA.Phone.BLLib.Data.Search();
			this.objSearch.OnCompleteEvent += new Assist.Event.CompleteEventHander(this.objSearch_OnCompleteEvent);
			this.m_QueryType = 3;
			this.CurrentPageIndex = 1;
			this.PageCount = 1;
		}

		/// <summary>
		/// All four app bar buttons start disabled; only a completed search or typed text enables
		/// them again.
		/// </summary>
		protected override void OnNavigatedTo( System.Windows.Navigation.NavigationEventArgs e ){
			(base.ApplicationBar.Buttons[0] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
			(base.ApplicationBar.Buttons[1] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
			(base.ApplicationBar.Buttons[2] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
			(base.ApplicationBar.Buttons[3] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
			QUAVERIA.Phone.BLLib.Data.GetTagList objGetTagList = new QUAVERIA.Phone.BLLib.Data.GetTagList(App.InterfaceUrlRoot, App.UrlParameter);
			objGetTagList.OnCompleteEvent += new Assist.Event.CompleteEventHander(this.objGetTagList_OnCompleteEvent);
			if (Assist.IO.RuntimeStatus.ContainsKey(Assist.IO.RuntimeStatus.Key_Query_Arr + "QueryText"))
			{
				this.m_keyword = Assist.IO.RuntimeStatus.Get<string>(Assist.IO.RuntimeStatus.Key_Query_Arr + "QueryText", string.Empty);
				this.txtSearchKey.Text = this.m_keyword;
				objGetTagList.Load(true, null);
				this.CurrentPageIndex = Assist.IO.RuntimeStatus.Get<int>(Assist.IO.RuntimeStatus.Key_Query_Arr + "listCurrentPageIndex", 1);
				this.PageCount = Assist.IO.RuntimeStatus.Get<int>(Assist.IO.RuntimeStatus.Key_Query_Arr + "listPageCount", 1);
				this.m_QueryType = Assist.IO.RuntimeStatus.Get<int>(Assist.IO.RuntimeStatus.Key_Query_Arr + "m_QueryType", 3);
				// A stored index or count of zero or less resets both to 1, so paging and the wait
				// text start from the first page.
				if( this.CurrentPageIndex <= 0 || this.PageCount <= 0 ){
					this.CurrentPageIndex = 1;
					this.PageCount = 1;
				}
				// m_keyword may be empty here, and PageBind then returns without loading. Type 3
				// only shows the tag list, so it runs no search; the search buttons follow the
				// restored text as they do when it is typed.
				if (this.m_QueryType != 3)
					this.PageBind( this.CurrentPageIndex, this.m_keyword, this.m_QueryType );
				else
					this.txtSearchKey_TextChanged(this.txtSearchKey, null);
			} else {
				// With no saved keyword the page opens in tag mode, its default.
				objGetTagList.Load(false, null);
			}
			base.OnNavigatedTo(e);
		}

		protected override void OnNavigatingFrom( System.Windows.Navigation.NavigatingCancelEventArgs e ){
			if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back){
				// The text box text is stored, not m_keyword, so an untried edit is what comes
				// back.
				Assist.IO.RuntimeStatus.Set<string>(Assist.IO.RuntimeStatus.Key_Query_Arr + "QueryText", this.txtSearchKey.Text);
				Assist.IO.RuntimeStatus.Set<int>(Assist.IO.RuntimeStatus.Key_Query_Arr + "listPageCount", this.PageCount);
				Assist.IO.RuntimeStatus.Set<int>(Assist.IO.RuntimeStatus.Key_Query_Arr + "listCurrentPageIndex", this.CurrentPageIndex);
				Assist.IO.RuntimeStatus.Set<int>(Assist.IO.RuntimeStatus.Key_Query_Arr + "m_QueryType", this.m_QueryType);
            }
            else
            {
				// Going back discards every saved key with this prefix, so the next visit starts
				// from an empty search.
				Assist.IO.RuntimeStatus.RemoveByStartsWith(Assist.IO.RuntimeStatus.Key_Query_Arr);
            }
			base.OnNavigatingFrom(e);
		}

		/// <summary>
		/// The tags are applied through SetListVisualStyle, so they only appear in the list while
		/// the page is in tag mode.
		/// </summary>
		private void objGetTagList_OnCompleteEvent( object Sender, Assist.Event.iCompleteEventArgs e ){
			this.lstStringTag = (e.ObjContent as List<string>);
			this.SetListVisualStyle();
		}

        /// <summary>
        /// 设置列表的显示类型
        /// </summary>
		private void SetListVisualStyle(){
            // 如果标签查询
			if (this.m_QueryType == 3){
				this.lstSearchList.ItemTemplate = (base.Resources["ListBoxTemplate_TigList"] as System.Windows.DataTemplate);
				this.lstSearchList.DataContext = this.lstStringTag;
			} else {
				// Binds the search object's result collection itself, so results it adds later
				// show up in the list.
				this.lstSearchList.ItemTemplate = (System.Windows.Application.Current.Resources["ListBoxControlTemplateRelative"] as System.Windows.DataTemplate);
				this.MagModelList = this.objSearch.MagModelList;
				this.lstSearchList.DataContext = this.MagModelList;
			}
		}

        /// <summary>
        /// 查询返回的事件
        /// </summary>
		private void objSearch_OnCompleteEvent( object Sender, Assist.Event.iCompleteEventArgs e ){
			if (e.Success){
				// PageCount comes from the reply and is used by the next-button check and the wait
				// text of later pages.
				this.PageCount = e.GetDicContent<int>("PageCount");
                // The buttons are set after a 500 ms delay. Previous is enabled only above page 1
                // and next only below PageCount, which keeps CurrentPageIndex within 1..PageCount.
                Assist.Ctrl.UIHelper.SetTimeout(500, () =>
                {
                    (base.ApplicationBar.Buttons[0] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = (this.CurrentPageIndex > 1);
                    (base.ApplicationBar.Buttons[1] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = true;
                    (base.ApplicationBar.Buttons[2] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = true;
                    (base.ApplicationBar.Buttons[3] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = (this.CurrentPageIndex < this.PageCount);
                });
                if (this.objSearch.MagModelList.Count == 0)
                {
                    // Any type other than 1 reads as articles here; tag mode never reaches this
                    // point because it runs no search.
                    string resultType = (this.m_QueryType == 1) ? "杂志" : "文章";
                    this.txtSearchKey.Focus();
                    this.ListTips.Text = "没有搜索到相关" + resultType;
                    this.ListTips.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {

                    this.ListTips.Visibility = System.Windows.Visibility.Collapsed;
                }
			} else {
                System.Windows.MessageBox.Show("获取杂志数据错误");
			}
			// Closes the wait indicator on success and on failure alike, matching the Begin call
			// in PageBind.
			this.Ctrl_ProcessWait.End();
		}
        /// <summary>
        /// 查询处理
        /// </summary>
        /// <param name="PageIndex">当前页码 从1开始</param>
        /// <param name="keyword">查询关键字</param>
        /// <param name="QueryType">查询的类型 1：杂志  2：文章  3：标签</param>
        private void PageBind(int PageIndex, string keyword, int QueryType)
        {
            // An empty keyword loads nothing and leaves the wait indicator closed.
            if (keyword.Length == 0)
            {
                return;
            }
            (base.ApplicationBar.Buttons[0] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
            (base.ApplicationBar.Buttons[3] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
            // Setting the text raises txtSearchKey_TextChanged, which turns the two search buttons
            // back on for a non-empty keyword.
            if (this.txtSearchKey.Text != this.m_keyword)
            {
                this.txtSearchKey.Text = this.m_keyword;
            }
            // The first page of a new search has PageCount 1 and gets the plain indicator. With
            // PageCount 5 and page 2, the message shows page 2 of 5.
            if (this.PageCount == 1)
            {
                this.Ctrl_ProcessWait.Begin();
            }
            else
            {
                this.Ctrl_ProcessWait.Begin("正在加载 第" + PageIndex + "页 / 共" + this.PageCount + "页 ,请稍候...");
            }
            // The service takes a zero-based page, so page 1 is sent as 0.
            this.objSearch.Load(App.InterfaceUrlRoot, App.UrlParameter, PageIndex - 1, MagListPageRowCount, keyword, QueryType);
            // Switches to the result template and collection right away, before the reply arrives.
            this.SetListVisualStyle();
        }
        /// <summary>
        /// 查询结果订阅选种
        /// </summary>
		private void lstSearchList_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e ){
			// Resetting SelectedIndex below raises this event again with no added items, which
			// this check skips.
			if (e.AddedItems.Count > 0){
				QUAVERIA.Phone.BLLib.DataModel.Magazine magazine = null;
				switch (this.m_QueryType){
				case 1:
					magazine = (e.AddedItems[0] as QUAVERIA.Phone.BLLib.DataModel.Magazine);
					base.NavigationService.Navigate(new System.Uri("/Reader.xaml?MagID=" + magazine.MagID, System.UriKind.Relative));
					break;
				case 2:
					magazine = (e.AddedItems[0] as QUAVERIA.Phone.BLLib.DataModel.Magazine);
					// Article results carry both the magazine and article ids, and both go into
					// the reader URI.
					base.NavigationService.Navigate(new System.Uri("/ReadArticleOnline.xaml?MagID=" + magazine.MagID + "&ArticleID=" + magazine.ArticleID, System.UriKind.Relative));
					break;
				case 3:
					// Putting a tag in the box raises TextChanged, which enables the search
					// buttons; no search starts until one is pressed.
					this.txtSearchKey.Text = e.AddedItems[0].ToString();
					break;
				}
				// Clearing the selection lets the same row be tapped again.
				this.lstSearchList.SelectedIndex = -1;
			}
		}
        /// <summary>
        /// 查看上一页
        /// </summary>
		private void AppBar_btnPrv_Click( object sender, System.EventArgs e ){
			// The index is decremented before PageBind reads it, so page 3 loads page 2.
			this.PageBind(this.CurrentPageIndex = this.CurrentPageIndex - 1, this.m_keyword, this.m_QueryType);
		}
        /// <summary>
        /// 查看下一页
        /// </summary>
		private void AppBar_btnNext_Click( object sender, System.EventArgs e ){
			this.PageBind(this.CurrentPageIndex = this.CurrentPageIndex + 1, this.m_keyword, this.m_QueryType);
		}
        /// <summary>
        /// 查询杂志
        /// </summary>
		private void AppBar_btnSearchMag_Click( object sender, System.EventArgs e ){
			this.Query(1);
		}
        /// <summary>
        /// 查询文章
        /// </summary>
		private void AppBar_btnArticle_Click( object sender, System.EventArgs e ){
			this.Query(2);
		}
        /// <summary>
        /// 搜索处理
        /// </summary>
        /// <param name="QueryType">查询类型 1：杂志 2：文章 其它：标签 包含关键字的</param>
		private void Query( int QueryType ){
			if (QueryType == 3){
				this.ListTips.Visibility = System.Windows.Visibility.Collapsed;
				this.m_QueryType = QueryType;
				this.SetListVisualStyle();
			} else {
				// An empty keyword returns here and keeps the current mode and list.
				this.m_keyword = this.txtSearchKey.Text.Trim();
				if (this.m_keyword.Length == 0){
					return;
				}
				// Focus is taken off the text box before the search starts.
				base.Focus();
				this.m_QueryType = QueryType;
				// A new search always starts at page 1 with an unknown page count.
				this.PageCount = 1;
				this.CurrentPageIndex = 1;
				this.PageBind(this.CurrentPageIndex, this.m_keyword, this.m_QueryType);
			}
		}

		protected override void OnBackKeyPress( System.ComponentModel.CancelEventArgs e ){
			Assist.Debug.TraceFormat("listv={0}", lstSearchList.GetValue(System.Windows.Controls.Primitives.RangeBase.ValueProperty));
			// With text present, back is cancelled and the box is cleared, which returns to the
			// tag list through TextChanged; only a second back press leaves the page.
			if (this.txtSearchKey.Text.Trim().Length > 0){
				e.Cancel = true;
				this.txtSearchKey.Text = string.Empty;
			}
			base.OnBackKeyPress(e);
		}
        /// <summary>
        /// 搜索关键词改变事件
        /// </summary>
		private void txtSearchKey_TextChanged( object sender, System.Windows.Controls.TextChangedEventArgs e ){
			// Empty or blank text switches to tag mode and disables all four buttons; non-empty
			// text enables only the two search buttons, leaving paging as it was.
			if (this.txtSearchKey.Text.Trim().Length == 0){
				this.Query(3);
				(base.ApplicationBar.Buttons[0] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
				(base.ApplicationBar.Buttons[1] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
				(base.ApplicationBar.Buttons[2] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
				(base.ApplicationBar.Buttons[3] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = false;
			} else {
				(base.ApplicationBar.Buttons[1] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = true;
				(base.ApplicationBar.Buttons[2] as Microsoft.Phone.Shell.ApplicationBarIconButton).IsEnabled = true;
			}
		}
        /// <summary>
        /// 输入框回车
        /// </summary>
		private void txtSearchKey_KeyUp( object sender, System.Windows.Input.KeyEventArgs e ){
			// Enter in the box runs a magazine search.
			if (e.PlatformKeyCode == 13){
				this.Query(1);
			}
		}
	}
}
