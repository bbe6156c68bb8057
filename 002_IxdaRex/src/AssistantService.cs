/*
 * Builds a menu tree by reflecting over the subclass's properties that carry a
 * SymbolResolver-derived attribute, sorted by that attribute's Order. A WindowContext property of
 * SymbolDesigner type becomes the current submenu. A MenuItemStack item gets the current submenu
 * and is added to the root Menu. FunctionType items, or SelectionResolver stubs, are appended to
 * the current submenu. Order normally comes from source line numbers, so each submenu property
 * must be declared before its entries and its parent item.
 */
using System;
using System.Linq;
using System.Reflection;

using AppKit;

namespace IxdaRex
{
	public abstract class AssistantService
	{
		public AssistantService()
		{
			Menu = new SymbolDesigner(null, null);
			var textProperties = GetType().GetProperties();
			// SingleOrDefault throws if a property carries two different SymbolResolver
			// subclasses. Properties with none are dropped.
			var textNames = textProperties.Select(property => new { property, orderAttribute = (SymbolResolver)property.GetCustomAttributes(typeof(SymbolResolver), true).SingleOrDefault() })
			                              .Where(p => p.orderAttribute != null)
			                              .OrderBy(p => p.orderAttribute.Order)
			                              .Select(p => p.property);
			NSMenu topLevelMenu = null;
			NSMenuItem parentItem = null;

			foreach (var property in textNames)
			{
				// A WindowContext property whose type is not SymbolDesigner falls through to the
				// checks below.
				if (Attribute.IsDefined(property, typeof(WindowContext)))
				{
					if (property.PropertyType == typeof(SymbolDesigner) || property.PropertyType.IsSubclassOf(typeof(SymbolDesigner)))
					{
						topLevelMenu = (NSMenu)property.GetValue(this);
						continue;
					}
				}
				if (Attribute.IsDefined(property, typeof(MenuItemStack)))
				{
					if (typeof(NSMenuItem).IsAssignableFrom(property.PropertyType))
					{
						parentItem = (NSMenuItem)property.GetValue(this);
						// Gets whichever submenu was seen most recently, or null if none has been
						// seen yet.
						parentItem.Submenu = topLevelMenu;
						Menu.AddItem(parentItem);
						continue;
					}
				}

				if (Attribute.IsDefined(property, typeof(FunctionType)))
				{
					if (typeof(NSMenuItem).IsAssignableFrom(property.PropertyType))
					{
						NSMenuItem item = (NSMenuItem)property.GetValue(this);
						// Requires an earlier WindowContext property; otherwise topLevelMenu is
						// still null here and this throws.
						topLevelMenu.AddItem(item);
					}
					else if (property.PropertyType == typeof(SelectionResolver))
					{
						SelectionResolver container = (SelectionResolver)property.GetValue(this);
						// The stub already carries the resolver's own submenu, so this nests a
						// further level.
						topLevelMenu.AddItem(container.Stub);
					}
				}
			}
		}

		public SymbolDesigner Menu
		{
			get; private set;
		}
	}
}
