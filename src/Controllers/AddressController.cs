using System;
using System.Collections.Generic;
using Lantavik.Models;
using Lantavik.Util;

namespace Lantavik.Controllers
{
    /// <summary> 区域、街道控制 </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>创建</item>
    /// </list>
    /// </remarks>
    public class AddressController
    {
        /// <summary>
        /// Created eagerly and shared by all callers.
        /// </summary>
        private static AddressController instance = new AddressController();

        /// <summary> 区域、街道控制 </summary>
        /// <value>区域、街道控制</value>
        public static AddressController Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary> 选择区域控制 </summary>
        public String SelectedAddress
        {
            get;
            set;
        }

        /// <summary> 商圈搜索控制 </summary>
        public int SearchType
        {
            get;
            set;
        }

        /// <summary> 构造 </summary>
        public AddressController()
        {
            this.SelectedAddress = null;
            // Starts with no selected address and a search type of -1.
            this.SearchType = -1;
        }

        /// <summary> 获得所有区域列表 </summary>
        /// <value>所有区域列表</value>
        public List<Addresses.District> DistrictItems
        {
            get
            {
                // Null until Addresses.Load runs with a city set. Each reload assigns a new list,
                // so references held earlier keep the old one.
                return Addresses.Districts;
            }
        }
    }
}
