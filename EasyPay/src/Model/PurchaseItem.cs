/*
 * One product on a purchase page. Only IsRecommand and DisplayPrice raise change notifications
 * through ObservableObject.Set; the other properties are plain, so a bound view won't see later
 * changes to them.
 */
using GalaSoft.MvvmLight;

namespace EasyPay.Model
{
    /// <summary>
    /// 购买页中的一个商品
    /// </summary>
    public class PurchaseItem : ObservableObject
    {
        public string Price { get; set; }

        public string Name { get; set; }

        public string StoreID { get; set; }

        public int? VIPType { get; set; }

        private bool isRecommand;

        public bool IsRecommand
        {
            get { return isRecommand; }
            set { Set(ref isRecommand, value); }
        }

        private string displayPrice;

        /// <summary>
        /// 展示的价格，未设置时与Price相同
        /// </summary>
        public string DisplayPrice
        {
            // Setting DisplayPrice back to null makes it follow Price again.
            get { return displayPrice ?? Price; }
            set { Set(ref displayPrice, value); }
        }
    }
}
