/*
 * Inserts an image file as an inline picture at a range with screen updating off, then shrinks it
 * according to the table it lands in.
 */
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using TorlaRio.FSPro.Word.TableManager;
using TorlaRio.FSPro.Word.Helpers;

namespace TorlaRio.FSPro.Word.Elements
{
    public class Picture
    {
        public static void Insert(Range rng, string path)
        {
            using (new DocScreenRefresher(Globals.Application))
            {
                Globals.Application.ScreenUpdating = false;

                Microsoft.Office.Interop.Word.InlineShape picture =
                    rng.InlineShapes.AddPicture(path);
                picture.LockAspectRatio = MsoTriState.msoCTrue;
                // Scales are percentages of original size: 49 in a block table, 23 in a content
                // table nested under three deep, 10 deeper; elsewhere the picture keeps its size.
                if (Block.IsInBlockTable(rng))
                    picture.ScaleHeight = picture.ScaleWidth = 49;
                else if (rng.IsInContentTable() && rng.TableNestedLevel()<3)
                    picture.ScaleHeight = picture.ScaleWidth = 23;
                else if (rng.IsInContentTable() && rng.TableNestedLevel()>2)
                    picture.ScaleHeight = picture.ScaleWidth = 10;
            }
        }
    }
}
