/*
 * A product list edited in the Inspector, giving one product id, a consumable flag and an id for
 * each store.
 */
using System;
using UnityEngine;

namespace DORDETEC
{
    [AddComponentMenu("")]
    public class ShoppingConfig : MonoBehaviour
    {
        [Serializable]
        public class Product
        {
            public string ProductId;
            public bool IsConsumable;

            public string IOSAppStoreId;
            public string GooglePlayId;
            public string WindowsPhoneId;
        }

        public Product[] Products;
    }
}
