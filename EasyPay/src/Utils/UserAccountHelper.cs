/*
 * Holds the process-wide account and the distribution channel that the host sets.
 */
using Scanner_OCR_Tool;

namespace EasyPay.Utils
{
    /// <summary>
    /// 分发渠道
    /// </summary>
    public enum DataServicesPlatform
    {
        Official,
        Huawei,
        Tencent,
        Lenovo,
        Put,
        Onlinedown,
        Kingsoft,
        Qihu360,
        Other
    }

    /// <summary>
    /// The account is chosen once, when the class is first used, so the platform check isn't
    /// repeated and every caller shares the same account object.
    /// </summary>
    public static class UserAccountHelper
    {
        /// <summary>
        /// 当前账户：UWP环境下为微软账户，否则为国内账户
        /// </summary>
        public static IUserAccount DefaultAccount { get; } = new PlatformHelper().IsUWPProgram() ? (IUserAccount)new MicrosoftUserAccount() : new NationUserAccount();

        /// <summary>
        /// 分发渠道，由宿主程序在启动时设置
        /// </summary>
        public static DataServicesPlatform CurrentPlatform { get; set; }
    }
}
