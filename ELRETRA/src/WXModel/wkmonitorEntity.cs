using System;

namespace WXModel
{
    /// <summary>
    /// 客户端监控实体, a row of the wkmonitor table
    /// </summary>
    public class wkmonitorEntity
    {
        public string wkpubno { get; set; }
        public string wkstate { get; set; }
        public string wkcom { get; set; }
        public DateTime wklogintime { get; set; }
        public DateTime wkonlinetime { get; set; }
    }
}
