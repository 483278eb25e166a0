namespace Assist.Text
{
    public static class StringHelp
    {
        /// <summary>
        /// 超过Length的文本截为Length个字符并加"…"
        /// </summary>
        public static string SubString(string Text, int Length)
        {
            if (Text == null || Text.Length <= Length)
                return Text;
            return Text.Substring(0, Length) + "…";
        }
    }
}
