/*
 * Contract that each account kind fulfils. It exposes the signed-in user, the privilege items and
 * the platform. Sign-in and privilege loading are each reported by a status property paired with a
 * change event. It also offers sign-in, sign-out, price loading and purchase.
 */
using System;
using System.Threading.Tasks;

namespace EasyPay
{
    /// <summary>
    /// 账户：登录状态、权限道具与购买
    /// </summary>
    public interface IUserAccount
    {
        PrivilegeItem[] Privileges { get; }

        UserInfo User { get; }

        LoginStatus CurrentLoginStatus { get; }

        event Action<LoginStatus> CurrentLoginStatusChanged;

        PrivilegeStatus CurrentLPrivilegeStatus { get; }

        event Action<PrivilegeStatus> CurrentPrivilegeStatusChanged;

        Platform CurrentPlatform { get; }

        Task<PayResult> Purchase(PrivilegeItem privilegeItem);

        Task<bool> UserLoginAsync();

        bool UserLogoutAsync();

        Task<bool> GetAllPrivilegeItem(params string[] productCodes);

        Task<bool> DefaultUserLoginAsync(bool isShowLoading = true);
    }
}
