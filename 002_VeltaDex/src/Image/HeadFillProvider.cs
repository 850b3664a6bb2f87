/*
 * Supplies per-nozzle image and mask lines to printheads. IHeadFillSource fetches a ColorLine by
 * line index and ink colour. HeadFillProvider answers it from an ImageCache for image data, and
 * for masks from either a mask ImageCache or an ImageLineSource. The constructor used decides
 * which mask source, if any, is present.
 */
namespace VeltaDex.Image
{
	#region IHeadFillSource

	public interface IHeadFillSource
	{
		ColorLine GetColorLine(int index, string color);
		ColorLine GetMaskColorLine(int index, string color);
	}

	#endregion

	public class HeadFillProvider : IHeadFillSource
	{
		#region Fields

		protected ImageCache source; 
		protected ImageCache maskCache;
        protected ImageLineSource maskLineSource;
        protected int maskLineIndex;
		protected StitchWaveMask waveMask;

		#endregion Fields

		#region Construction

		public HeadFillProvider(ImageCache source)
		{
			this.source = source;
		}
        public HeadFillProvider(ImageCache source, ImageCache mask)
        {
            this.source = source;
            maskCache = mask;
        }
        public HeadFillProvider(ImageCache source, ImageCache mask, int maskLineIndex)
        {
            this.source = source;
            maskCache = mask;
            this.maskLineIndex = maskLineIndex;
        }
        public HeadFillProvider(ImageCache source, ImageLineSource mask)
        {
            this.source = source;
            maskLineSource = mask;
        }
        public HeadFillProvider(ImageCache source, ImageLineSource mask, int maskLineIndex)
        {
            this.source = source;
            maskLineSource = mask;
            this.maskLineIndex = maskLineIndex;
        }

		#endregion

		#region IHeadFillSource memebers

		/// <summary>
		/// Returns a new ColorLine built from the cache's line, or null when there is no source;
		/// the Xaar fill replaces a null line with an empty one.
		/// </summary>
		public virtual ColorLine GetColorLine(int index, string color)
		{
			if ( source != null )
				return new ColorLine( source.GetColorLine(index, color) );
			else return null;
		}

		/// <summary>
		/// No constructor sets both mask sources. With neither set, or when ReadLine returns false,
		/// the result is null.
		/// </summary>
		public virtual ColorLine GetMaskColorLine(int index, string color)
		{
			// first try to use the mask cache
			if ( maskCache != null )
				return maskCache.GetColorLine(index, color);
			
			// second try to use the mask line source
			if ( maskLineSource != null )
			{
				ImageLine line;
				if ( maskLineSource.ReadLine(index, out line) )
					return line[color];
			}

			return null;
		}

		#endregion

		#region Properties

		public StitchWaveMask WaveMask
		{
			get { return waveMask; }
			set { waveMask = value; }
		}

       /// <summary>
       /// Zero unless one of the constructors that takes an index was used; this property can only
       /// read it.
       /// </summary>
       public int MaskLineIndex
       {
           get { return maskLineIndex; }
       }
		#endregion Properties
	}
}
