using System;
using System.Collections.Generic;

namespace Scanner_OCR_Model
{
    /// <summary>
    /// OCR接口的请求信息
    /// </summary>
    public class BaiDuOCRInterfaceInfo
    {
        /// <summary>
        /// 请求地址
        /// </summary>
        public String RequestURL { get; set; }

        /// <summary>
        /// 请求方法
        /// </summary>
        public String RequestMethod { get; set; }

        /// <summary>
        /// 请求内容类型
        /// </summary>
        public String Content_Type { get; set; }

        /// <summary>
        /// 请求参数
        /// </summary>
        public Dictionary<String, String> Args { get; set; } = new Dictionary<String, String>();
    }
}
