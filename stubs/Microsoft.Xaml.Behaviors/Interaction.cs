// Stand-in for Microsoft.Xaml.Behaviors.Interaction and its attached collections (Microsoft.Xaml.Behaviors.Wpf is
// not served here): Interaction.Behaviors / Interaction.Triggers on any element, usable from XAML as
// xmlns:i="http://schemas.microsoft.com/xaml/behaviors".
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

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

        // XAML's <i:Interaction.Behaviors> adds to the collection this returns; its items attach to obj as added.
        public static BehaviorCollection GetBehaviors(DependencyObject obj) => GetCollection<BehaviorCollection>(obj, BehaviorsStoreProperty);

        public static TriggerCollection GetTriggers(DependencyObject obj) => GetCollection<TriggerCollection>(obj, TriggersStoreProperty);

        private static T GetCollection<T>(DependencyObject obj, DependencyProperty store) where T : Freezable, IAttachedObject, new()
        {
            var collection = (T)obj.GetValue(store);
            if (collection == null)
            {
                collection = new T();
                obj.SetValue(store, collection);
                collection.Attach(obj);
            }
            return collection;
        }
    }

    public interface IAttachedObject
    {
        void Attach(DependencyObject dependencyObject);
    }

    // Items attach to the collection's element when they are added.
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private DependencyObject associatedObject;

        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null && associatedObject != null)
                    foreach (T item in e.NewItems) item.Attach(associatedObject);
            };
        }

        public void Attach(DependencyObject dependencyObject)
        {
            associatedObject = dependencyObject;
            foreach (T item in this) item.Attach(dependencyObject);
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public sealed class TriggerCollection : AttachableCollection<EventTrigger>
    {
        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }
}
