/*
 * Declares the shared enums: the two third-party sign-in and payment methods, the account kinds,
 * the three-step progress of sign-in and of privilege loading, and the platforms.
 */
namespace EasyPay
{
    /// <summary>
    /// 第三方登录与支付方式
    /// </summary>
    public enum LoginType
    {
        WeChat,
        Alipay
    }

    public enum UserAccountType
    {
        Mircosoft,
        Nation
    }

    public enum LoginStatus
    {
        Fail,
        Loading,
        Suc
    }

    public enum PrivilegeStatus
    {
        Fail,
        Loading,
        Suc
    }

    public enum Platform
    {
        Win32,
        UWP
    }
}
