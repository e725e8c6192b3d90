// Stand-in for Microsoft.Xaml.Behaviors.EventTrigger / InvokeCommandAction
// (Microsoft.Xaml.Behaviors.Wpf is not served here): an event of the element runs its actions, e.g. a command.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    // Runs its actions whenever the associated object raises the event named EventName (a CLR event, routed ones
    // included, looked up by name).
    [ContentProperty("Actions")]
    public class EventTrigger : Freezable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), new PropertyMetadata(null));

        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        public EventTrigger()
        {
            // As a property value the actions share the trigger's inheritance context (and so the element's bindings).
            SetValue(ActionsPropertyKey, new FreezableCollection<InvokeCommandAction>());
        }

        public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionsPropertyKey.DependencyProperty);

        public string EventName { get; set; }

        public void Attach(DependencyObject dependencyObject)
        {
            EventInfo info = dependencyObject.GetType().GetEvent(EventName);
            if (info == null)
                throw new ArgumentException("No event '" + EventName + "' on " + dependencyObject.GetType().Name + ".");
            // (object, EventArgs) binds to any (object, XxxEventArgs) handler type.
            info.AddEventHandler(dependencyObject, Delegate.CreateDelegate(info.EventHandlerType, this, OnEventMethod));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (InvokeCommandAction action in Actions) action.Invoke();
        }

        protected override Freezable CreateInstanceCore() => new EventTrigger();
    }

    // Executes Command with CommandParameter (null when that is not set), if the command can execute.
    public class InvokeCommandAction : Freezable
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

        public void Invoke()
        {
            ICommand command = Command;
            object commandParameter = CommandParameter;
            if (command != null && command.CanExecute(commandParameter)) command.Execute(commandParameter);
        }

        protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
    }
}
