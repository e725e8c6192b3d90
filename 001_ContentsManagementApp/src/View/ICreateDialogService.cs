/*
 * Factory contract returning an IDialogService for the generic Window type, which must have a
 * public parameterless constructor.
 */
using System.Windows;

namespace ContentsManagementApp.View
{
	public interface ICreateDialogService
	{
		/// <summary>
		/// 指定した型のWindowを扱うIDialogServiceを生成する
		/// </summary>
		/// <typeparam name="SubDialogType">ダイアログとして扱うWindowの型</typeparam>
		/// <returns>生成したIDialogService</returns>
		IDialogService CreateDialog<SubDialogType>() where SubDialogType : Window, new();
	}
}
