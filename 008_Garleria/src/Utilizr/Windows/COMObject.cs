using System;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Utilizr.Windows
{
    /// <summary>
    /// Forwards dynamic member access to the COM instance by reflection. Wraps COM results and
    /// unwraps COMObject arguments, so chained calls keep working.
    /// </summary>
    public class COMObject : DynamicObject, IDisposable
    {
        private object _instance;

        public COMObject(object instance)
        {
            _instance = instance;
        }

        public static dynamic CreateObject(string progId)
        {
            // Passing true makes an unknown ProgID throw instead of returning null.
            Type type = Type.GetTypeFromProgID(progId, true);
            return new COMObject(Activator.CreateInstance(type));
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = Wrap(Invoke(binder.Name, BindingFlags.GetProperty, new object[0]));
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            Invoke(binder.Name, BindingFlags.SetProperty, new[] { Unwrap(value) });
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = Wrap(Invoke(binder.Name, BindingFlags.InvokeMethod, Array.ConvertAll(args, Unwrap)));
            return true;
        }

        private object Invoke(string name, BindingFlags flags, object[] args)
        {
            return _instance.GetType().InvokeMember(name, flags, null, _instance, args);
        }

        private static object Wrap(object value)
        {
            return value != null && Marshal.IsComObject(value) ? new COMObject(value) : value;
        }

        private static object Unwrap(object value)
        {
            return value is COMObject com ? com._instance : value;
        }

        /// <summary>
        /// Releases only this wrapper's instance. Wrappers returned from members must be disposed
        /// separately.
        /// </summary>
        public void Dispose()
        {
            if (_instance != null && Marshal.IsComObject(_instance))
                Marshal.ReleaseComObject(_instance);
            _instance = null;
        }
    }
}
