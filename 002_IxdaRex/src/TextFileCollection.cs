/*
 * Delegate receiving IProgressChangedEventArgs; returns nothing.
 */
using Seldevel.Model;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	public delegate void TextFileCollection (IProgressChangedEventArgs args);
}
