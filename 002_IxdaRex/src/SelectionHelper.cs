/*
 * Delegate receiving an ExceptionBundle; returns nothing.
 */
using Seldevel.Persistence;
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace IxdaRex
{
	public delegate void SelectionHelper (ExceptionBundle exBundle);
}
