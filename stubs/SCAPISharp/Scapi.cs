// Stand-in for SCAPISharp, the .NET wrapper of the Windows Security Center API and of the AMS
// protected service (Windows itself, absent here). It records what it is given, machine-wide as
// the Security Center does: the registered product, its remediation path, and the state and
// up-to-date flag last reported. A state is taken as any enum, since the product reports
// its own states as well as SCAPI_PRODUCT_STATE.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCAPISharp
{
    public enum SCAPI_PRODUCT_STATE
    {
        SCAPI_PRODUCT_STATE_ON = 0,
        SCAPI_PRODUCT_STATE_OFF = 1,
        SCAPI_PRODUCT_STATE_SNOOZED = 2,
        SCAPI_PRODUCT_STATE_EXPIRED = 3,
    }

    public enum WSC_SECURITY_PRODUCT_SUBSTATUS
    {
        WSC_SECURITY_PRODUCT_SUBSTATUS_NOT_SET = 0,
        WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION = 1,
        WSC_SECURITY_PRODUCT_SUBSTATUS_ACTION_RECOMMENDED = 2,
        WSC_SECURITY_PRODUCT_SUBSTATUS_ACTION_NEEDED = 3,
    }

    public class AmsLogEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class WscProduct
    {
        public string Name { get; set; }
        public string RemediationPath { get; set; }
        public string State { get; set; }
        public bool UpToDate { get; set; }
    }

    public class Scapi
    {
        private static readonly object LOCK = new object();
        private static readonly List<WscProduct> _products = new List<WscProduct>();
        private static WscProduct _own;
        private static bool _amsInitialised;

        public event EventHandler<AmsLogEventArgs> AmsLogEvent;

        public WscProduct[] GetSecurityProviders()
        {
            lock (LOCK)
                return _products.ToArray();
        }

        public bool IsProviderRegistered(string displayName)
        {
            lock (LOCK)
                return _products.Any(p => p.Name == displayName);
        }

        public void RegisterProduct(string remediationPath, string displayName)
        {
            lock (LOCK)
            {
                UnregisterProduct();
                _own = new WscProduct { Name = displayName, RemediationPath = remediationPath, State = SCAPI_PRODUCT_STATE.SCAPI_PRODUCT_STATE_OFF.ToString() };
                _products.Add(_own);
            }
        }

        public void UnregisterProduct()
        {
            lock (LOCK)
            {
                _products.Remove(_own);
                _own = null;
            }
        }

        public void UpdateProductState(Enum state, bool upToDate)
        {
            lock (LOCK)
            {
                if (_own == null)
                    throw new InvalidOperationException("No product is registered.");
                _own.State = state.ToString();
                _own.UpToDate = upToDate;
            }
        }

        public void AmsWscInit(string commDll, string licenceKeyPath, uint productId)
        {
            _amsInitialised = true;
            AmsLogEvent?.Invoke(this, new AmsLogEventArgs { Message = "AmsWscInit " + productId });
        }

        public void AmsWscRegisterRemediation(string remediationPath, string displayName, string amsDirectory)
        {
            AssertAms();
            RegisterProduct(remediationPath, displayName);
        }

        public void AmsWscUnregisterRemediation()
        {
            AssertAms();
            UnregisterProduct();
        }

        public void AmsWscUpdateStatus(Enum state, bool assumeUpToDate)
        {
            AssertAms();
            UpdateProductState(state, assumeUpToDate);
        }

        public void AmsWscUpdateSubStatus(WSC_SECURITY_PRODUCT_SUBSTATUS firewall, WSC_SECURITY_PRODUCT_SUBSTATUS antivirus, WSC_SECURITY_PRODUCT_SUBSTATUS antispyware)
        {
            AssertAms();
        }

        public void AmsWscPrepareUninstall()
        {
            AssertAms();
        }

        public void AmsWscShutdownProtectedService()
        {
            _amsInitialised = false;
        }

        private static void AssertAms()
        {
            if (!_amsInitialised)
                throw new InvalidOperationException("The AMS interface is not initialised.");
        }
    }
}
