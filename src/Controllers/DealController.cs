using System;
using System.Collections.Generic;
using Lantavik.Network;
using Lantavik.Models;

namespace Lantavik.Controllers
{
    /// <summary>
    /// Paged deal list filtered by address and category, as CouponController's coupons. Dispatcher
    /// must be set before any load, because results are applied through it.
    /// </summary>
    public class DealController : PagedListController<DealItem>
    {
        private static DealController instance = new DealController();

        public static DealController Instance
        {
            get
            {
                return DealController.instance;
            }
        }

        protected override void StartRequest(int index, String address, int category, Action<int, IEnumerable<DealItem>> done)
        {
            DealRequest.Start(index, address, category, new DealRequest.OnComplete(done));
        }
    }
}
