/*
 * A TextBlock subclass takes a bindable ObservableCollection of Inline objects and mirrors it into
 * the control's own Inlines. When the property changes, the CollectionChanged handler moves from
 * the old collection to the new one, and the Inlines are rebuilt. Every later edit to the bound
 * collection triggers the same full rebuild.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Garleria.WPF
{
    public class TextBlockBindingEx : TextBlock
    {
        /// <summary>
        /// The default is null, and setting null later clears the control's Inlines.
        /// </summary>
        public static readonly DependencyProperty InlinesBindableProperty = DependencyProperty.Register(
            "InlinesBindable",
            typeof(ObservableCollection<Inline>),
            typeof(TextBlockBindingEx),
            new PropertyMetadata(null, OnInlinesBindableChanged));

        private static void OnInlinesBindableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = e.OldValue as ObservableCollection<Inline>;
            // Unsubscribing stops edits to a replaced collection from still rewriting this
            // control.
            if (oldValue != null) oldValue.CollectionChanged -= ((TextBlockBindingEx)d).InlinesBindable_CollectionChanged;

            var newValue = e.NewValue as ObservableCollection<Inline>;
            if (newValue != null) newValue.CollectionChanged += ((TextBlockBindingEx)d).InlinesBindable_CollectionChanged;

            var txtBlkBndEx = d as TextBlockBindingEx;
            if (txtBlkBndEx == null) return;

            // A Reset rebuild loads the new collection's current items at once.
            Inlines_CollectionChanged(txtBlkBndEx, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private static void Inlines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var txtBlkBndEx = sender as TextBlockBindingEx;
            if (txtBlkBndEx == null) return;

            // The event arguments are ignored, so every change is a full rebuild. For example,
            // adding one Run to three items clears Inlines and re-adds all four in collection
            // order.
            txtBlkBndEx.Inlines.Clear();
            if (txtBlkBndEx.InlinesBindable == null) return;
            txtBlkBndEx.Inlines.AddRange(txtBlkBndEx.InlinesBindable);
        }

        // The collection raises CollectionChanged as its own sender, so the control passes itself on.
        private void InlinesBindable_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Inlines_CollectionChanged(this, e);

        public ObservableCollection<Inline> InlinesBindable
        {
            get => (ObservableCollection<Inline>)GetValue(InlinesBindableProperty);
            set => SetValue(InlinesBindableProperty, value);
        }
    }
}
