/*
 * Builds a bit filter from one or more masks, read from XML `character` children or from a single
 * mask string, and applies it to a byte array. With byte completion on, each mask's selected bits
 * become whole bytes of their own, and the results are joined in order. With it off, all masks
 * write into one shared bit stream, so their bits pack together before a final flush. When there
 * are no masks in byte-completion mode, the input comes back unchanged.
 */
using System.Collections.Generic;
using System.Xml;

using hi2txt.wellano.common.io;
using hi2txt.wellano.common.xml;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.lang_java.io;


namespace hi2txt.wellano.hi2txt.model
{
	/// <summary>
	/// Bitmask
	/// </summary>
	public class Bitmask
	{
		protected string mId;

		protected List<BitmaskMask> mMasks;

		protected bool mByteCompletion = true;

		public Bitmask()
		{
		}

		public Bitmask(string pSimpleMask)
		{
			BitmaskMask bm = new BitmaskMask();
			bm.setValue(pSimpleMask);

			if (mMasks == null)
				mMasks = new List<BitmaskMask>();
			mMasks.Add(bm);
		}

		public bool loadDescription(XmlNode pXML)
		{
			mId = XMLTags.readAttribute(pXML, "bitmask", "id", null, XMLTags.Presence.MANDATORY);

			// Optional attribute; if it is absent, the current value (true unless changed) is
			// kept.
			mByteCompletion = XMLTags.readAttributeAsBoolean(pXML, "character", "byte-completion", mByteCompletion, XMLTags.Presence.OPTIONAL);

			IList<XmlNode> nodes = XMLFactory.getChildrenByTagName(pXML, "character");
			if (nodes != null)
			{
				foreach (XmlNode node in nodes)
				{
					BitmaskMask bm = new BitmaskMask();
					// Masks that fail to parse are dropped, and the description still reports
					// success.
					if (bm.loadDescription(node))
					{
						if (mMasks == null)
							mMasks = new List<BitmaskMask>();
						mMasks.Add(bm);
					}
				}
			}

			return true;
		}

		public string getId()
		{
			return mId;
		}

		public byte[] format(byte[] data)
		{
			ByteArrayOutputStream baos = null;

			if (mByteCompletion)
			{
				if (mMasks != null)
				{
					// Every mask reads the input from its first bit, so each mask selects bits on
					// its own instead of consuming the input in turn.
					foreach (BitmaskMask bm in mMasks)
					{
						if (baos == null)
							baos = new ByteArrayOutputStream();
						try
						{
							baos.write(bm.format(data));
						}
						catch (System.IO.IOException ex)
						{
							// A failed write is logged and that mask's bytes are skipped, but the
							// remaining masks still run.
							Log.err(ex.Message);
						}
					}
				}
			}
			else
			{
				ByteArrayOutputStream bmos = new ByteArrayOutputStream();
				BitOutputStream bos = new BitOutputStream(bmos);

				if (mMasks != null)
				{
					foreach (BitmaskMask bm in mMasks)
					{
						try
						{
							bm.format(data, bos);
						}
						catch (System.IO.IOException ex)
						{
							Log.err(ex.Message);
						}
					}
				}

				try
				{
					bos.flush();
					bmos.flush();
				}
				catch (System.IO.IOException ex)
				{
					Log.err(ex.Message);
				}

				// baos is always non-null after this branch, so bit-packing mode never falls back
				// to returning the input.
				baos = bmos;
			}

			if (baos != null)
			{
				return baos.toByteArray();
			}

			return data;
		}
	}
}
