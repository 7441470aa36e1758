/*
 * Describes where a validation takes place: the style, element title, position in map, block and
 * table, allowed styles, table actions and InfoType. GetFriendlyName turns the position into a
 * readable phrase. Copy and SameAs let callers clone a context and compare positions.
 */
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.Validations
{
	public class Context
	{
		// styles

		public string StyleName { get; set; }

		// element

		public string ElementTitle { get; set; }

		// position

		public bool InMap { get; set; }
		public bool InBlock { get; set; }
		public int? TableLevel { get; set; }
		public int TableRow { get; set; }
		public int TableColumn { get; set; }
		public bool IsFirstRowHeader { get; set; }
		public bool InTableHeader { get; set; }

		// style lists

		public StyleName[] ValidStyles { get; set; }

		// context actions

		public bool CanInsertTable { get; set; }

		public bool CanDeleteTable { get; set; }

		// misc
		public InfoType InfoType { get; set; }

		#region

		public string GetFriendlyName()
		{
			// A null TableLevel compares as false, so it falls through to the block checks; for
			// level 3 in row 1 the result is "at Table Level 2" followed by the Heading group text
			// in parentheses.
			if( TableLevel > 1)
			{
				var headerInfo = TableRow == 1 ? " (" + EnumTranslator.GetEnumText(Store.FontSet.TypeGroup.Heading) + ")" : string.Empty;
				return Translations.AtTableLevel.Text + " " + (TableLevel - 1) + headerInfo;
			}
			else if (InBlock)
			{
				return Translations.InBlock.Text;
			}
			else
			{
				return Translations.OutsideBlock.Text;
			}
		}

		/// <summary>
		/// A shallow copy, so the copy can be changed while the original keeps its values.
		/// </summary>
		public Context Copy()
		{
			// MemberwiseClone shares the ValidStyles array between copy and original, so changing
			// its elements affects both, while assigning a new array to the copy does not.
			return (Context)MemberwiseClone();
		}

		#endregion

		#region Comparers

		public bool SameAs(Context other)
		{
			// Only position fields and InfoType are compared; StyleName, ElementTitle,
			// ValidStyles, InTableHeader and the CanInsertTable and CanDeleteTable flags are
			// ignored, and a null other gives false.
			return other != null
				&& InBlock.Equals(other.InBlock)
				&& InMap.Equals(other.InMap)
				&& TableLevel.Equals(other.TableLevel)
				&& TableRow.Equals(other.TableRow)
				&& TableColumn.Equals(other.TableColumn)
				&& InfoType.Equals(other.InfoType)
				&& IsFirstRowHeader.Equals(other.IsFirstRowHeader);
		}
		#endregion
	}
}
