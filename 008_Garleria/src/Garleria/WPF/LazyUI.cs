using System;
using System.Windows;

namespace Garleria.WPF
{
    public class LazyUI : LazyLoadDispatch<UIElement>
    {
        public LazyUI(Func<UIElement> create) : base(create)
        {
        }
    }

    /// <summary>
    /// Builds the value on first use through the application dispatcher, because WPF elements
    /// belong to the thread that made them.
    /// </summary>
    public class LazyLoadDispatch<T> where T : class
    {
        private readonly Func<T> _create;
        private T _value;

        public bool IsValueLoaded => _value != null;

        public T Value
        {
            get
            {
                // Checked again inside the dispatcher call so two readers don't both create the
                // value. A null result is created again on the next read.
                if (_value == null)
                    SafeInvoker.SafeInvoke(Application.Current?.Dispatcher, () => { if (_value == null) _value = _create(); });
                return _value;
            }
        }

        public LazyLoadDispatch(Func<T> create)
        {
            _create = create;
        }
    }
}
