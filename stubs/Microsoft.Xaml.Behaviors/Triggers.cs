// Stand-in for Microsoft.Xaml.Behaviors.TriggerBase / EventTrigger / TriggerAction / InvokeCommandAction
// (Microsoft.Xaml.Behaviors.Wpf is not served here): an event of the element runs its actions, e.g. a command.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(FreezableCollection<TriggerAction>), typeof(TriggerBase), new PropertyMetadata(null));

        protected TriggerBase()
        {
            // As a property value the actions share the trigger's inheritance context (and so the element's bindings).
            SetValue(ActionsPropertyKey, new FreezableCollection<TriggerAction>());
        }

        public FreezableCollection<TriggerAction> Actions => (FreezableCollection<TriggerAction>)GetValue(ActionsPropertyKey.DependencyProperty);

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        protected abstract void OnAttached();

        protected void InvokeActions()
        {
            foreach (TriggerAction action in Actions) action.Invoke();
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    // Runs its actions whenever the associated object raises the event named EventName (a CLR event, routed ones
    // included, looked up by name).
    public class EventTrigger : TriggerBase
    {
        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        public string EventName { get; set; }

        protected override void OnAttached()
        {
            EventInfo info = AssociatedObject.GetType().GetEvent(EventName);
            if (info == null)
                throw new ArgumentException("No event '" + EventName + "' on " + AssociatedObject.GetType().Name + ".");
            // (object, EventArgs) binds to any (object, XxxEventArgs) handler type.
            info.AddEventHandler(AssociatedObject, Delegate.CreateDelegate(info.EventHandlerType, this, OnEventMethod));
        }

        private void OnEvent(object sender, EventArgs e) => InvokeActions();
    }

    public abstract class TriggerAction : Freezable
    {
        public abstract void Invoke();

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    // Executes Command with CommandParameter (null when that is not set), if the command can execute.
    public class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public override void Invoke()
        {
            ICommand command = Command;
            object commandParameter = CommandParameter;
            if (command != null && command.CanExecute(commandParameter)) command.Execute(commandParameter);
        }
    }
}
