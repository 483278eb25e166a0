/*
 * Fetches an article list from a fixed path under a given root, turns the XML reply into at most
 * TopCount items, and downloads their images in the background. Load clears the list, stops any
 * running image batch and starts the string request. The request's completion handler either
 * passes the parsed element to BindData or reports failure. BindData fills the collection with a
 * placeholder image per item, queues each Url for download and reports success before any image
 * arrives. When a batch finishes, its images are copied into the items by index, but only if it is
 * still the current batch.
 */
using System;
using System.Xml.Linq;
using Assist.Event;
using Assist.Net;
using System.Collections.ObjectModel;

namespace Assist.CodeTemplate
{
    public class GetData : iCompleteEvent
    {

        public event CompleteEventHander OnCompleteEvent;

        /// <summary>
        /// Called with false when the fetch or parse fails, and with true once BindData has filled
        /// the list.
        /// </summary>
        void Event_OnCompleteEvent(bool Success)
        {
            Assist.Event.iCompleteEventArgs Args = new iCompleteEventArgs();
            Args.Success = Success;            
            if (OnCompleteEvent != null)
                OnCompleteEvent(this, Args);                
        }
        
        /// <summary>
        /// 数据 
        /// </summary>
        public ObservableCollection<DataModule> Data_DataModule { get; set; }

      

        string InterfaceUrl;
        Assist.Net.StringLoader DataStringLoader;           
        Assist.Net.ImagesLoader ImgsLoader;
        /// <summary>
        /// Caps the items taken from one reply; later child elements are ignored.
        /// </summary>
        readonly int TopCount = 15;
        /// <summary>
        /// 创建实例
        /// </summary>
        /// <param name="InterfaceUrlRoot">接口URL基</param>
        public GetData(string InterfaceUrlRoot)
        {
            InterfaceUrl = InterfaceUrlRoot + "/DataService/interface/andrd_getArticleList.jsp";
            Data_DataModule = new ObservableCollection<DataModule>();
            DataStringLoader = new StringLoader();
            DataStringLoader.OnCompleteEvent += new CompleteEventHander(DataStringLoader_OnCompleteEvent);
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="UrlParameter">接口URL参数</param>
        public void Load(string UrlParameter)
        {
            // Prefixes the query mark when it is missing, so "page=2" becomes "?page=2"; a null
            // parameter throws here.
            if (!UrlParameter.StartsWith("?"))
                UrlParameter = "?" + UrlParameter;
            if (Data_DataModule.Count != 0)
                Data_DataModule.Clear();            
            // The previous batch's images must not reach the new list.
            if (ImgsLoader != null)
                ImgsLoader.Stop();
            // Leaving ImgsLoader null means a late completion from the old batch fails the
            // identity check in ImgsLoader_OnCompleteEvent.
            ImgsLoader = null;
            DataStringLoader.Load(InterfaceUrl + UrlParameter,false,3,"Temp");                
        }
        //数据下载
        void DataStringLoader_OnCompleteEvent(object Sender, iCompleteEventArgs e)
        {            
            // DM stays null on a failed download as well as on a bad reply, so both reach the
            // failure branch.
            XElement DM = null;
            if (e.Success)//数据获取成功
            {
                // The reply must contain wml, then card, then DataModule; a reply that is not XML
                // or misses a level is reported as a failure.
                try
                {
                    XDocument xDoc = XDocument.Parse(e.StrContent);
                    var W = xDoc.Element("wml");
                    var C = W.Element("card");
                    DM = C.Element("DataModule");
                }
                catch (Exception) { }
            }
            if (DM != null)
                BindData(DM);//绑定数据
            else//故障处理
                Event_OnCompleteEvent(false);               
        }

        void BindData(XElement XE)
        {
            // Counts down once per child element, including skipped ones: with 15, the loop stops
            // right after the fifteenth element.
            int EndInt = TopCount;
            ImgsLoader = new ImagesLoader();//图片下载对象
            foreach (var e in XE.Elements())
            {
                DataModule DI = new DataModule();
                // An element with a missing ID or Url, or a non-integer ID, throws before
                // AddUrlTask and is skipped.
                try
                {
                    DI.ID = int.Parse(e.Attribute("ID").Value);                        
                    DI.Url = e.Attribute("Url").Value;
                    DI.Image = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Res/ArtBack.jpg", UriKind.Relative));//默认图
                    //将图片URL添加入图片收集器
                    ImgsLoader.AddUrlTask(DI.Url, "Index");
                    Data_DataModule.Add(DI);                                            
                }
                catch (Exception) { if (System.Diagnostics.Debugger.IsAttached) { }; }
                DI = null;
                if (--EndInt == 0)
                    break;
            }
            //异步图片下载
            ImgsLoader.OnCompleteEvent += new CompleteEventHander(ImgsLoader_OnCompleteEvent);
            ImgsLoader.BeginLoad("Temp");

            // Success means the list is filled; the images replace the placeholders later through
            // the Image setter.
            Event_OnCompleteEvent(true);
        }

        void ImgsLoader_OnCompleteEvent(object Sender, Assist.Event.iCompleteEventArgs e)
        {
            Assist.Net.ImagesLoader IL = (Assist.Net.ImagesLoader)Sender;
            // Drops results from a batch that a later Load has replaced.
            if (IL != ImgsLoader)
                return;
            for (int i = 0; i < IL.ImgSourceList.Count; i++)
                Data_DataModule[i].Image = IL.ImgSourceList[i].Image;
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in BindData.
            ImgsLoader.OnCompleteEvent -= new CompleteEventHander(ImgsLoader_OnCompleteEvent);
            ImgsLoader = null;         
        }
    }

}
