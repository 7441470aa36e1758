/*
 * Embeds a YouTube or Vimeo video as an inline shape at a range and sizes it for any table around
 * it. A URL that is not already an iframe is turned into embed code by the matching helper. A
 * first-frame image is downloaded to the temp folder and passed as the poster frame. Screen
 * refresh is handled by DocScreenRefresher for the whole call.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Word.Helpers;
using Microsoft.Office.Interop.Word;
using System;
using System.IO;

namespace TorlaRio.FSPro.Word.Elements
{
    public class Video
    {
        public static void Insert(Range rng, string url)
        {
            using (new DocScreenRefresher(Globals.Application))
            {
                var embedCode = url;

                // Any URL not recognised as YouTube is treated as Vimeo.
                bool isYouTube = UrlHelper.IsYoutube(url);
                if (!embedCode.StartsWith("<iframe"))
                {
                    embedCode = isYouTube? YoutubeHelper.UrlToEmbedCode(url) : VimeoHelper.UrlToEmbedCode(url);
                }

                object screenTip = "";
                if (isYouTube)
                {
                    var imageUrl = YoutubeHelper.GetUrlForFirstFrame(url);
                    screenTip = YoutubeHelper.DownloadImageFromUrl(imageUrl, System.IO.Path.GetTempPath());
                }
                else
                {
                    var imageUrl = VimeoHelper.GetUrlForFirstFrame(url);
                    screenTip = VimeoHelper.DownloadImageFromUrl(imageUrl, System.IO.Path.GetTempPath());
                }

                object width = 100;
                object height = 100;
                Globals.Application.ScreenUpdating = false;
                InlineShape shape = null;
                // If AddWebVideo throws, shape stays null and the method returns with nothing
                // inserted.
                try
                {
                    shape = rng.InlineShapes.AddWebVideo(embedCode, ref width,
                    ref height, ref screenTip, url, Type.Missing);
                }
                catch (Exception ex)
                {
                    
                }

                if (shape == null)
                    return;
  
                if (Block.IsInBlockTable(rng)) //Dont know how many columns the table will have yet, so we cant create 50%
                {
                    var columnIndex = rng.GetColumnIndex();
                    var rowIndex = rng.GetRowIndex();

                    var cell = rng.Tables[1].Rows[rowIndex].Cells[columnIndex];
                    // The ratio of cell width to shape width fits the video to the cell and keeps
                    // its aspect. A 200pt cell and a 100pt shape double both scales.
                    var resize = cell.Width / shape.Width;
                    shape.ScaleWidth *= resize;
                    shape.ScaleHeight *= resize;
                }
                else if (FSTools.IsInContentTable(rng) && rng.TableNestedLevel() <= 2)
                {
                    // Fixed percentages are used: 23 in content tables nested two deep or less,
                    // and 10 when nested deeper.
                    shape.ScaleHeight = shape.ScaleWidth = 23;
                }
                else if (FSTools.IsInContentTable(rng) && rng.TableNestedLevel() > 2)
                {
                    shape.ScaleHeight = shape.ScaleWidth = 10;
                }
            }
        }
    }
}
