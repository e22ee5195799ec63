/*
 * Carries the Id of the language entry a view asks to remove.
 */
namespace RebootConfigurator.EventArguments
{
	using System;

	public class RemoveLanguageArg : EventArgs
	{
		public string Id { get; set; }
	}
}
