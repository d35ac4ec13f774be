//
// INTERFACE: IIAPStore - a store that InappPurchases buys from: the live store (IAPStore) or the sandbox (MockIAPStore)
//

using System;
using System.Collections.Generic;

namespace WinPhoneRunnerAppInterop
{
    public delegate void IAPOperationComplete(bool _success);

    public interface IIAPStore
    {
        void Load(IAPOperationComplete _complete);
        void PurchaseProduct(string _id, IAPOperationComplete _complete);
        bool ProductPurchased(string _id);
        void ConsumeProduct(string _id);
        void SynchroniseProducts(List<IAPProduct> _products);
    }
}
