/*
 * Lists the reader chip types to read; the list is null until set.
 */
using System.Collections.Generic;

namespace Calrebex.AuthCollection.Model
{
    public class RFConfigModel
    {
        /// <summary>
        /// 指定读取的读卡类型
        /// </summary>
        public List<string> ReadRfChipList { get; set; }
    }
}
