/*
 * Singleton paged-list controller for coupon shops: the shared Instance forwards each page request
 * to CouponRequest and passes the results back through the caller's callback.
 */
using System;
using System.Collections.Generic;
using Lantavik.Network;
using Lantavik.Models;

namespace Lantavik.Controllers
{
    public class CouponController : PagedListController<ShopItem>
    {
        private static CouponController instance = new CouponController();

        public static CouponController Instance
        {
            get
            {
                return CouponController.instance;
            }
        }

        /// <summary>
        /// Wraps done in the CouponRequest.OnComplete delegate type, so the request calls back with
        /// the same count and item list the caller expects.
        /// </summary>
        protected override void StartRequest(int index, String address, int category, Action<int, IEnumerable<ShopItem>> done)
        {
            CouponRequest.Start(index, address, category, new CouponRequest.OnComplete(done));
        }
    }
}
