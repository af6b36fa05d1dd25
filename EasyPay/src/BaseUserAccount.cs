/*
 * Defines the shared account contract: login and privilege state, the purchasable items, and the
 * result of a purchase. BaseUserAccount holds the two status values and raises an event only when
 * a status actually changes, so subclasses drive the UI just by assigning CurrentLoginStatus and
 * CurrentLPrivilegeStatus. PrivilegeItem sorts by the number it parses out of its Price text,
 * which lets a caller order items by price with OrderBy. UserInfo and PayResult have internal
 * setters, so only this assembly fills them in.
 */
using Scanner_OCR_Tool;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace EasyPay
{
    public abstract class BaseUserAccount : IUserAccount
    {
        /// <summary>
        /// Supplied through SetWin32LoginType. GetPayType has the same LoginType signature and is
        /// set through SetWin32PayType.
        /// </summary>
        protected Func<LoginType> GetLoginType { get; set; }

        protected Func<LoginType> GetPayType { get; set; }

        public PrivilegeItem[] Privileges { get; protected set; }

        public UserInfo User { get; protected set; }

        public abstract UserAccountType AccountType { get; }

        /// <summary>
        /// Starts at Fail, so the first change to Loading or Suc raises the event.
        /// </summary>
        private LoginStatus currentLoginStatus = LoginStatus.Fail;

        public event Action<LoginStatus> CurrentLoginStatusChanged;

        public LoginStatus CurrentLoginStatus
        {
            get { return currentLoginStatus; }
            // Assigning the value it already holds raises nothing, so repeating Suc does not
            // notify listeners twice.
            protected set
            {
                if (currentLoginStatus != value)
                {
                    currentLoginStatus = value;
                    CurrentLoginStatusChanged?.Invoke(value);
                }
            }
        }

        private PrivilegeStatus currentLPrivilegeStatus = PrivilegeStatus.Fail;

        public event Action<PrivilegeStatus> CurrentPrivilegeStatusChanged;

        public PrivilegeStatus CurrentLPrivilegeStatus
        {
            get { return currentLPrivilegeStatus; }
            // Same guard as the login status: the event fires only when the value actually
            // changes.
            protected set
            {
                if (currentLPrivilegeStatus != value)
                {
                    currentLPrivilegeStatus = value;
                    CurrentPrivilegeStatusChanged?.Invoke(value);
                }
            }
        }

        public Platform CurrentPlatform { get; protected set; }

        public BaseUserAccount()
        {
            // The platform is decided once, at construction, and has no public setter.
            CurrentPlatform = new PlatformHelper().IsUWPProgram() ? Platform.UWP : Platform.Win32;
        }


        public void SetWin32LoginType(Func<LoginType> func)
        {
            GetLoginType = func;
        }

        public void SetWin32PayType(Func<LoginType> func)
        {
            GetPayType = func;
        }

        public abstract Task<PayResult> Purchase(PrivilegeItem privilegeItem);

        public abstract Task<bool> UserLoginAsync();

        public abstract bool UserLogoutAsync();

        public abstract Task<bool> GetAllPrivilegeItem(params string[] productCodes);

        /// <summary>
        /// isShowLoading false (a re-check after a payment) keeps the login status from passing
        /// through Loading.
        /// </summary>
        public abstract Task<bool> DefaultUserLoginAsync(bool isShowLoading = true);
    }

    public class UserInfo
    {
        public string UserName { get; internal set; }

        public bool IsVIP { get; internal set; }

        public string ExpiredDate { get; internal set; }
    }

    public class PrivilegeItem : IComparable
    {
        /// <summary>
        /// Captures the first run of digits, with an optional dot and up to two decimals. For
        /// example, "¥12.50/month" yields "12.50".
        /// </summary>
        public static Regex Reg = new Regex("(\\d+\\.?\\d{0,2})");

        /// <summary>
        /// A blank or unparsable price, and any argument that is null or not a PrivilegeItem,
        /// counts as -100. Such items therefore sort before every parsed price. For example, "12"
        /// compared with a null price compares 12 with -100 and returns a positive value.
        /// </summary>
        public int CompareTo(object y)
        {
            double x = -100.0;
            if (!string.IsNullOrWhiteSpace(Price))
            {
                Match match = Reg.Match(Price);
                if (match.Success && double.TryParse(match.Value, out double priceX))
                {
                    x = priceX;
                }
            }

            double y1 = -100.0;
            if (y != null)
            {
                if (y is PrivilegeItem priceItem)
                {
                    if (!string.IsNullOrWhiteSpace(priceItem.Price))
                    {
                        Match match = Reg.Match(priceItem.Price);
                        if (match.Success && double.TryParse(match.Value, out double priceY))
                        {
                            y1 = priceY;
                        }

                    }
                }
            }

            // Sorting with this comparison puts items in ascending order of parsed price.
            return x.CompareTo(y1);
        }

        public string Key { get; set; }

        public string Title { get; set; }

        public string Price { get; set; }

        public int? VIPType { get; set; }

        /// <summary>
        /// 价格的币种，如 "CNY"
        /// </summary>
        public string Unit { get; set; }
    }

    public class PayResult
    {
        public PayResult()
        {
        }

        public UserAccountType UserAccountType { get; internal set; }

        public bool IsSuccess { get; internal set; }

        public string SuccessMessage { get; internal set; }
    }
}
