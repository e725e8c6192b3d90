using Prism.Mvvm;

using System;

namespace ContentsManagementApp.ViewModel
{
	/// <summary>
	/// Event arguments for CloseEvent
	/// </summary>
	public class DialogResultEventArgs : EventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_result">Result</param>
		public DialogResultEventArgs(bool _result)
		{
			Result = _result;
		}

		/// <summary>
		/// Evaluation result
		/// </summary>
		public bool Result { get; private set; }
	}

	/// <summary>
	/// ViewModel base class of Dialog
	/// </summary>
	public class DialogViewModelBase : Prism.Mvvm.BindableBase
	{
		/// <summary>
		/// Close event of Dialog
		/// </summary>
		public event EventHandler<DialogResultEventArgs> CloseEvent;

		/// <summary>
		/// Close this dialog
		/// Raise the event to the View to notify the close request of the dialog
		/// </summary>
		/// <param name="result">Result</param>
		protected void CloseDialog(bool result)
		{
			// With no View subscribed, nothing happens and the dialog stays open.
			CloseEvent?.Invoke(this, new DialogResultEventArgs(result));
		}
	}
}
