// Stand-in for Microsoft.Xaml.Behaviors.Behavior / Behavior<T> (Microsoft.Xaml.Behaviors.Wpf is not served here):
// an object attached to an element through Interaction.GetBehaviors, with an OnAttached hook.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : Freezable, IAttachedObject
    {
        protected DependencyObject AttachedTo { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AttachedTo = dependencyObject;
            OnAttached();
        }

        protected virtual void OnAttached() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject => (T)AttachedTo;
    }
}
