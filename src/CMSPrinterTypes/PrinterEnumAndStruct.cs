/*
 * Defines printer model codes, printer states, feed modes, and two containers for the text and
 * image placed on a card at ejection. Each enum member carries a StringValue attribute with its
 * display text. Each container has clear, which empties it, and isValid, which checks it.
 */
using HSUtils;

namespace CMSPrinterTypes
{
    /// <summary>
    /// Backed by uint, so UNKNOWN at 0 is also the value of an unset field.
    /// </summary>
    public enum CMSPrintTypes : uint
    {
        [StringValue("UNKNOWN")]
        UNKNOWN = 0,
        [StringValue("SP35")]
        SP35 = 1,
        [StringValue("MAGICARD")]
        MAGICARD = 2
    };
}
namespace PrinterInterface
{
    /// <summary>
    /// Negative values mark states with no real reading: -2 for a detection failure and -1 for
    /// unknown.
    /// </summary>
    public enum PrinterStatus
    {
        [StringValue("Detection Error")]
        ST_DETECTION_ERR = -2,
        [StringValue("Unknown")]
        ST_UNKNOWN = -1,
        [StringValue("Ready")]
        ST_READY = 0,
        [StringValue("Busy")]
        ST_BUSY = 1,
        [StringValue("Error")]
        ST_ERROR = 2,
        [StringValue("Offline")]
        ST_OFFLINE = 3,
        [StringValue("Not responding")]
        ST_NOT_RESPONDING = 4,
        [StringValue("Suspended")]
        ST_SUSPENDED = 5,
        [StringValue("Network not responding")]
        ST_NETWORK_NOT_RESPONDING = 6
    }

    public enum PrinterFeedType
    {
        [StringValue("Contacted")]
        CONTACTED = 0,
        [StringValue("Contactless")]
        CONTACTLESS = 1
    };

    //Used to hold the data to be printed on the card during ejection.
    public struct PrintStringContainer
    {
        /// <summary>
        /// Strings become empty rather than null, so isValid returns false right after this call.
        /// </summary>
        public void clear()
        {
            stringText = string.Empty;
            stringStartX = 0;
            stringStartY = 0;
            stringEndX = 0;
            stringEndY = 0;
            stringFontSize = 0;
            stringFontWeight = string.Empty;
            stringFontFamily = string.Empty;
            stringAlignment = string.Empty;
        }
        /// <summary>
        /// Only the four string fields are checked, so font size 0 at position 0,0 still passes. A
        /// default struct fails, because its strings are null.
        /// </summary>
        public bool isValid()
        {
            if (string.IsNullOrWhiteSpace(stringText))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(stringFontWeight))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(stringFontFamily))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(stringAlignment))
            {
                return false;
            }
            return true;
        }

        public string stringText { get; set; }
        public int stringStartX { get; set; }
        public int stringStartY { get; set; }
        public int stringEndX { get; set; }
        public int stringEndY { get; set; }
        public int stringFontSize { get; set; }
        public string stringFontWeight { get; set; }
        public string stringFontFamily { get; set; }
        public string stringAlignment { get; set; }
    };

    //Used to print image on the card during ejection.
    public struct ImageDetailsContainer
    {
        /// <summary>
        /// Empties the path, so isValid returns false afterwards.
        /// </summary>
        public void clear()
        {
            imageFilePath = string.Empty;
            XImage = 0;
            YImage = 0;
            imageWidth = 0;
            imageHeight = 0;
        }

        /// <summary>
        /// Only the path is checked; a 0 by 0 image at 0,0 still counts as valid.
        /// </summary>
        public bool isValid()
        {
            if (string.IsNullOrWhiteSpace(imageFilePath))
            {
                return false;
            }
            return true;
        }
        public string imageFilePath { get; set; }
        public int XImage { get; set; }
        public int YImage { get; set; }
        public int imageWidth { get; set; }
        public int imageHeight { get; set; }
    };

}
