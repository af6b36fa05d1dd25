// Stand-in for Windows.System and Windows.Services.Store (Microsoft.Windows.SDK.Contracts, not
// served here): just the members that EasyPay.MicrosoftUserAccount calls, awaitable as it awaits
// them. The machine's current user is the one locally authenticated local user. The store sells
// nothing and holds no licence until a test's own call adds one to AssociatedProducts or
// AddOnLicenses, and every purchase is answered as not purchased.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.System
{
    public enum UserAuthenticationStatus
    {
        Unauthenticated,
        LocallyAuthenticated,
        RemotelyAuthenticated
    }

    public enum UserType
    {
        LocalUser,
        RemoteUser,
        LocalGuest,
        RemoteGuest
    }

    public class User
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>
        {
            { "FirstName", Environment.UserName },
            { "LastName", "" },
        };

        public UserAuthenticationStatus AuthenticationStatus { get; } = UserAuthenticationStatus.LocallyAuthenticated;

        public UserType Type { get; } = UserType.LocalUser;

        public static Task<IReadOnlyList<User>> FindAllAsync()
        {
            return Task.FromResult<IReadOnlyList<User>>(new[] { new User() });
        }

        public Task<object> GetPropertyAsync(string value)
        {
            properties.TryGetValue(value, out object property);
            return Task.FromResult(property);
        }
    }
}

namespace Windows.Services.Store
{
    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased,
        NetworkError,
        ServerError
    }

    public class StorePrice
    {
        public string FormattedRecurrencePrice { get; set; }

        public string CurrencyCode { get; set; }
    }

    public class StoreSku
    {
        public string CustomDeveloperData { get; set; }
    }

    public class StoreProduct
    {
        public string StoreId { get; set; }

        public string Title { get; set; }

        public StorePrice Price { get; set; }

        public IReadOnlyList<StoreSku> Skus { get; set; } = new StoreSku[0];
    }

    public class StoreProductQueryResult
    {
        public IReadOnlyDictionary<string, StoreProduct> Products { get; internal set; }
    }

    public class StoreLicense
    {
        public DateTimeOffset ExpirationDate { get; set; }
    }

    public class StoreAppLicense
    {
        public IReadOnlyDictionary<string, StoreLicense> AddOnLicenses { get; internal set; }
    }

    public class StorePurchaseResult
    {
        public StorePurchaseStatus Status { get; internal set; }

        public Exception ExtendedError { get; internal set; }
    }

    public class StoreContext
    {
        /// <summary>
        /// The store's add-on products, filled only by a test's own call.
        /// </summary>
        public static Dictionary<string, StoreProduct> AssociatedProducts { get; } = new Dictionary<string, StoreProduct>();

        /// <summary>
        /// The user's add-on licences, filled only by a test's own call.
        /// </summary>
        public static Dictionary<string, StoreLicense> AddOnLicenses { get; } = new Dictionary<string, StoreLicense>();

        public static StoreContext GetForUser(Windows.System.User user)
        {
            return new StoreContext();
        }

        public Task<StoreProductQueryResult> GetAssociatedStoreProductsAsync(IEnumerable<string> productKinds)
        {
            return Task.FromResult(new StoreProductQueryResult { Products = new Dictionary<string, StoreProduct>(AssociatedProducts) });
        }

        public Task<StoreAppLicense> GetAppLicenseAsync()
        {
            return Task.FromResult(new StoreAppLicense { AddOnLicenses = new Dictionary<string, StoreLicense>(AddOnLicenses) });
        }

        public Task<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            return Task.FromResult(new StorePurchaseResult { Status = StorePurchaseStatus.NotPurchased });
        }
    }
}
