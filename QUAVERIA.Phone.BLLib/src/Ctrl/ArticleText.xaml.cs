/*
 * Shows article text as a stack of wrapped TextBlocks in spBody, one for each line of the text,
 * and cuts lines longer than 650 characters into 650-character pieces. Setting Text calls
 * OnTextPropertyChanged and SetText, which splits the text and queues the build on the dispatcher.
 * The queued pass raises OnBindTextComplete when it ends. ContentText and BindTexting are shared
 * by that pass, pause and resume: pause clears BindTexting so the pass stops, and resume rebuilds
 * from ContentText.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text;

namespace QUAVERIA.Phone.BLLib.Ctrl
{
    public partial class ArticleText : UserControl
    {
        /// <summary>
        /// The default value "ArticleText" does not invoke the callback, so the panel is only built
        /// once Text is set.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string),
            typeof(ArticleText),
            new PropertyMetadata("ArticleText",
            new PropertyChangedCallback(OnTextPropertyChanged)));

        CacheMode cm = new BitmapCache();

        public delegate void BindTextComplete(Object Sender);
        public event BindTextComplete OnBindTextComplete;
        private void SendEventBindTextComplete(Object Sender)
        {
            if (OnBindTextComplete != null)
            {
                OnBindTextComplete(Sender);
            }
        }

        public ArticleText()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the current lines. It is null after empty text, and a queued pass compares it by
        /// reference to see whether its text is still current.
        /// </summary>
        private string[] ContentText;
        private bool BindTexting = false;

        private void SetText(string e)
        {
            BindTexting = true;
            if (e != null && e.Length > 0)
            {
                spBody.Children.Clear();
                ContentText = e.Split('\n');
                string[] BindText = ContentText;
                int MaxCharCount = 650;
                // The chunks are added in a later dispatcher pass, so this method returns before
                // the panel is filled; a pass whose text has since been replaced adds nothing.
                this.Dispatcher.BeginInvoke(() =>
                 {
                     if (ContentText == BindText && ContentText.Length > 0)
                     {
                         // BindTexting is checked before each line but not between the pieces of a
                         // long line. The complete event below is raised even when a pause ends
                         // the loop early.
                         for (int i = 0; i < ContentText.Length && BindTexting; i++)
                         {
                             string tempText = ContentText[i];

                             if (tempText.Length > MaxCharCount)
                             {
                                 StringBuilder sb = new StringBuilder();
                                 int index = 0;
                                 int length = 0;
                                 int timerCount = 0;

                                 // Trace for 1500 characters: the loop runs with index 0, 650 and
                                 // 1300, and the last piece takes the remaining 200. The test uses
                                 // the previous piece's start, so the tail is always added.
                                 while ((index + MaxCharCount) < tempText.Length)
                                 {
                                     index = MaxCharCount * (timerCount);
                                     length = (index + MaxCharCount) > tempText.Length ? tempText.Length - index : MaxCharCount;
                                     string useText = tempText.Substring(index, length);
                                     AddText("\n" + useText);
                                     timerCount++;
                                 }
                             }
                             else
                             {
                                 // AddText trims the leading newline off again. For an empty line,
                                 // that newline is what lets the length check pass, so blank lines
                                 // still become empty TextBlocks and keep their spacing.
                                 AddText("\n" + tempText);
                             }
                         }
                         SendEventBindTextComplete(this);
                     }
                 });
            }
            else
            {
                ContentText = null;
                spBody.Children.Clear();
                spBody.Children.Add(new Border());
            }
        }

        private void AddText(string Text)
        {
            if (Text != null && Text.Length > 0)
            {
                TextBlock t = new TextBlock();
                t.CacheMode = new BitmapCache();
                if (Text.Length > 0)
                {
                    t.Text = Text.TrimStart('\n');
                    t.TextWrapping = TextWrapping.Wrap;
                    spBody.Children.Add(t);
                }
            }
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ArticleText t = d as ArticleText;
            string s = e.NewValue as string;
            t.SetText(s);
        }

        /// <summary>
        /// Stops the chunked binding before its next line.
        /// </summary>
        public void pause()
        {
            BindTexting = false;
        }

        /// <summary>
        /// Binds the text again in full when a pause cut the binding short.
        /// </summary>
        public void resume()
        {
            // BindTexting stays true after a finished pass, so this only rebuilds after a pause.
            // Rejoining with '\n' restores the split text, so the build restarts from the first
            // line, and the Text property itself is left unchanged.
            if (!BindTexting && ContentText != null)
                SetText(string.Join("\n", ContentText));
        }

        public string Text
        {
            set
            {
                SetValue(TextProperty, value);
            }
            get
            {
                return (string)GetValue(TextProperty);
            }
        }
    }
}
