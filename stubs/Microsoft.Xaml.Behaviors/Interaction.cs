// Stand-in for Microsoft.Xaml.Behaviors.Interaction and its attached collections (Microsoft.Xaml.Behaviors.Wpf is
// not served here): Interaction.Behaviors / Interaction.Triggers on any element, usable from XAML as
// xmlns:i="http://schemas.microsoft.com/xaml/behaviors".
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "i")]

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        // The collections are stored as values of these properties, so the items (Freezables) get the element as
        // inheritance context: their bindings see its DataContext and its named elements.
        private static readonly DependencyProperty BehaviorsStoreProperty = DependencyProperty.RegisterAttached(
            "BehaviorsStore", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        private static readonly DependencyProperty TriggersStoreProperty = DependencyProperty.RegisterAttached(
            "TriggersStore", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        // XAML's <i:Interaction.Behaviors> adds to the collection this returns; it is attached to obj at once.
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsStoreProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsStoreProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersStoreProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersStoreProperty, triggers);
                triggers.Attach(obj);
            }
            return triggers;
        }
    }

    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    // Items attach to the collection's object when added (or when the collection is attached) and detach when removed.
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnItemsChanged;
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (T item in this) item.Attach(dependencyObject);
        }

        public void Detach()
        {
            foreach (T item in this) item.Detach();
            AssociatedObject = null;
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (T item in e.OldItems) item.Detach();
            if (e.NewItems != null && AssociatedObject != null)
                foreach (T item in e.NewItems) item.Attach(AssociatedObject);
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }
}
