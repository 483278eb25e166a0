/*
 * Fetches an article list through DataListBase and turns the XML reply into at most 15
 * ArticleModel items, which it passes to the base completion event.
 */
using System.Xml.Linq;
using Assist.Data;
using System.Collections.ObjectModel;
using QUAVERIA.Phone.BLLib.DataModel;
namespace QUAVERIA.Phone.BLLib.Data
{
    /// <summary>
    /// 获取mag文章列表
    /// </summary>
    public class GetArticleList : DataListBase
    {
        //构造
        public GetArticleList(string InterfaceUrlRoot,string UrlParameter)
            : base(InterfaceUrlRoot, "/DataService/interface/getArticleList.jsp", UrlParameter,"sid")
        {
            ArticleModelList = new ObservableCollection<ArticleModel>();
        }

        //列表
        public ObservableCollection<ArticleModel> ArticleModelList { get; set; }


        //加载
        public void Load()
        {
            base.Load(false, null);
        }

        //将返回文本转为列表
        public override void BindToList(bool IsSuccess, string BindList)
        {
            // Earlier results are cleared first, so each load replaces the list; the reply is
            // parsed whatever the value of IsSuccess.
            ArticleModelList.Clear();

            XDocument xLevelList = XDocument.Parse(BindList);
            XElement listNode = xLevelList.Element("wml").Element("card").Element("articlelist");

            // Caps the list: with 20 articles in the reply, the 15th add brings the counter to
            // zero and the loop stops.
            int bindCount = 15;

            foreach (XNode node in listNode.Nodes())
            {
                XElement itemNode = (XElement)node;

                ArticleModel arm = new ArticleModel();

                // Every item must carry articleid as a GUID string and magid as an integer, and a
                // malformed value throws from the parse.
                arm.ArticleID = new System.Guid(itemNode.Attribute("articleid").Value);
                arm.ArticleName = itemNode.Attribute("title").Value;
                arm.ArticlePicURL = itemNode.Attribute("img").Value;
                arm.MagID = int.Parse(itemNode.Attribute("magid").Value);
                arm.SubDate = "更新时间:" + itemNode.Attribute("date").Value;

                ArticleModelList.Add(arm);
                if ((--bindCount) == 0) break;
            }

            Event_OnCompleteEvent(IsSuccess, ArticleModelList);
        }

    }
}
