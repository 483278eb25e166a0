/*
 * Holds one index entry's name, summary and page number as plain strings.
 */
using System.Windows;

namespace QUAVERIA.Phone.BLLib.DataModel
{
    public class IndexModel
    {

        public string Name { get; set; }
        public string Summary { get; set; }
        public string PageNum { get; set; }

    }
}
