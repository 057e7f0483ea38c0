/*
 * Builds and stores the list of size items, each holding a width and height in its own Stage unit
 * plus a resolution, with pixel values worked out on demand by ToPixels. CreateAllItems joins four
 * sources in order: built-in presets from CreateFrameItems, user entries that LoadSavedItems
 * rebuilds from dictionaries in CacheStore, an optional item from CreateBorderItems, and a
 * trailing custom-size item. SaveItem compares a new item with that whole list by pixel size and
 * resolution, and depending on the result appends its ToDictionary form to the same cache list.
 * Constants and flags come from PackedData, strings from StringTable, and several choices depend
 * on the current Threshold mode from DisplayContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Imaging
{
	public class PlacedItem
	{
		public PlacedItem(double width, double height, Stage unit, long resolution, bool orientationMatters, string label)
		{
			this.widthValue = width;
			this.heightValue = height;
			this.unit = unit;
			this.Resolution = resolution;
			this.OrientationMatters = orientationMatters;
			this.label = label;
			// Both flags start from stored defaults; LoadSavedItems later overwrites showSize and
			// CreateAllItems overwrites IsCustomSize after construction, so constructor values are
			// not final for those items.
			this.IsCustomSize = PackedData.ReadInt(18748) != 0;
			this.showSize = PackedData.ReadInt(18752) != 0;
		}

		public long WidthPixels
		{
			get
			{
				// Computed on every read from the stored unit and Resolution, so changing the
				// public Resolution field changes the pixel size straight away.
				return ToPixels(this.widthValue, unit, this.Resolution);
			}
		}
		public long HeightPixels
		{
			get
			{
				return ToPixels(this.heightValue, unit, this.Resolution);
			}
		}
		public string DisplayText
		{
			get
			{
				// The custom-size item shows fixed text and ignores size and label.
				if (this.IsCustomSize)
				{
					return StringTable.GetString(0x7164);
				}
				string text = null;
				// For the unit that matches this stored value, the text uses pixel counts; for any
				// other unit it uses the raw width and height passed through FormatNumber.
				if ((int)unit == PackedData.ReadInt(17592))
				{
					text = SingletonHolder0772.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.GetString(0x7183), this.WidthPixels, this.HeightPixels, PlacedItem.GetUnitSuffix(this.unit));
				}
				else
				{
					text = SingletonHolder0772.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.GetString(0x7183), PlacedItem.FormatNumber(this.widthValue), PlacedItem.FormatNumber(this.heightValue), PlacedItem.GetUnitSuffix(this.unit));
				}
				// The label takes over only when it is non-null and its length from Holder047
				// exceeds a stored threshold; otherwise the size text alone is returned.
				if (this.label != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(this.label) > PackedData.ReadInt(17596))
				{
					if (this.showSize)
					{
						return SharedHolder139.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.GetString(0x719E), this.label, text);
					}
					return this.label;
				}
				return text;
			}
		}
		/// <summary>
		/// Multiplies by a per-unit factor and the scale, then the cast truncates toward zero. For
		/// example, Stage.First with value 2.5 and scale 300 gives 750, and 1.999 at scale 100
		/// gives 199. Stage.Fourth ignores scale, and an undefined Stage returns a fixed stored
		/// value whatever the input.
		/// </summary>
		public static long ToPixels(double value, Stage unit, long scale)
		{
			switch (unit)
			{
			case Stage.First:
				return (long)(value * (double)scale);
			case Stage.Second:
				return (long)(value * PackedData.ReadDouble(17600) * (double)scale);
			case Stage.Third:
				return (long)(value * PackedData.ReadDouble(17608) * (double)scale);
			case Stage.Fourth:
				return (long)value;
			default:
				return PackedData.ReadInt(17616);
			}
		}
		/// <summary>
		/// Divides where ToPixels multiplies: Stage.First with 750 and scale 300 gives 2.5. A scale
		/// of zero in the first three cases divides by zero in floating point rather than throwing.
		/// </summary>
		public static double FromPixels(long value, Stage unit, long scale)
		{
			switch (unit)
			{
			case Stage.First:
				return (double)value / (double)scale;
			case Stage.Second:
				return (double)value / (PackedData.ReadDouble(17620) * (double)scale);
			case Stage.Third:
				return (double)value / (PackedData.ReadDouble(17628) * (double)scale);
			case Stage.Fourth:
				return (double)value;
			default:
				return PackedData.ReadDouble(17636);
			}
		}
		public static string GetUnitSuffix(Stage unit)
		{
			switch (unit)
			{
			case Stage.First:
				return StringTable.GetString(0x71B1);
			case Stage.Second:
				return StringTable.GetString(0x5818);
			case Stage.Third:
				return StringTable.GetString(0x581D);
			case Stage.Fourth:
				return StringTable.GetString(0x71BE);
			default:
				// Any Stage outside the four cases gets no suffix, so display text ends without a
				// unit instead of failing.
				return "";
			}
		}
		public static string FormatNumber(double value)
		{
			return Holder132.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.GetString(0x5C4A), value);
		}
		/// <summary>
		/// Reads one 28-byte preset record at offset: width as a double at +0, height as a double at
		/// +8, the unit at +16, the resolution at +20 and the orientation flag at +24. This is why the offsets in
		/// CreateFrameItems step by 28, e.g. 17676, 17704, 17732.
		/// </summary>
		private static void AddPreset(ArrayList list, int offset, int textId)
		{
			PlacedItem item = new PlacedItem(PackedData.ReadDouble(offset), PackedData.ReadDouble(offset + 8), (Stage)PackedData.ReadInt(offset + 16), PackedData.ReadInt(offset + 20), PackedData.ReadInt(offset + 24) != 0, StringTable.GetString(textId));
			// Items are appended in call order, so the sequence of AddPreset calls sets the order
			// shown in the list.
			SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(list, item);
		}
		public static ArrayList CreateFrameItems()
		{
			ArrayList arrayList = Holder107.c1e2335350c6377d02a94d53c8e8c9c13();
			Threshold mode = DisplayContext.c8a9678872dce226a7ac7b02d2b504815();
			// The defaults hold for every mode except the two checked below, which each replace
			// both flags with their own stored values.
			bool showExtended = (byte)PackedData.ReadInt(17644) != 0;
			bool showSmall = (byte)PackedData.ReadInt(17648) != 0;
			if ((int)mode == PackedData.ReadInt(17652))
			{
				showExtended = (byte)PackedData.ReadInt(17656) != 0;
				showSmall = (byte)PackedData.ReadInt(17660) != 0;
			}
			else if ((int)mode == PackedData.ReadInt(17664))
			{
				showExtended = (byte)PackedData.ReadInt(17668) != 0;
				showSmall = (byte)PackedData.ReadInt(17672) != 0;
			}
			// The 15 presets outside any flag check are always added; showExtended adds 15 more
			// and showSmall adds 3, so the list holds 15 to 33 items. With both flags true it
			// holds 33.
			AddPreset(arrayList, 17676, 0x71CB);
			AddPreset(arrayList, 17704, 0x71E8);
			AddPreset(arrayList, 17732, 0x71F3);
			AddPreset(arrayList, 17760, 0x71FE);
			AddPreset(arrayList, 17788, 0x7209);
			AddPreset(arrayList, 17816, 0x7214);
			AddPreset(arrayList, 17844, 0x7221);
			AddPreset(arrayList, 17872, 0x722E);
			// Optional groups are interleaved with the fixed ones, so enabling a flag inserts
			// items in the middle without changing the relative order of the others.
			if (showExtended)
			{
				AddPreset(arrayList, 17900, 0x7257);
				AddPreset(arrayList, 17928, 0x727E);
				AddPreset(arrayList, 17956, 0x728D);
				AddPreset(arrayList, 17984, 0x72B0);
				AddPreset(arrayList, 18012, 0x72BF);
				AddPreset(arrayList, 18040, 0x72CE);
				AddPreset(arrayList, 18068, 0x7303);
				AddPreset(arrayList, 18096, 0x7312);
				AddPreset(arrayList, 18124, 0x7321);
				AddPreset(arrayList, 18152, 0x7330);
				AddPreset(arrayList, 18180, 0x733F);
			}
			if (showSmall)
			{
				AddPreset(arrayList, 18208, 0x734E);
			}
			AddPreset(arrayList, 18236, 0x735D);
			AddPreset(arrayList, 18264, 0x7386);
			AddPreset(arrayList, 18292, 0x73AF);
			AddPreset(arrayList, 18320, 0x73C2);
			AddPreset(arrayList, 18348, 0x73C7);
			AddPreset(arrayList, 18376, 0x73CC);
			if (showExtended)
			{
				AddPreset(arrayList, 18404, 0x73D1);
				AddPreset(arrayList, 18432, 0x73D6);
			}
			if (showSmall)
			{
				AddPreset(arrayList, 18460, 0x73DB);
				AddPreset(arrayList, 18488, 0x73E0);
			}
			AddPreset(arrayList, 18516, 0x73E5);
			if (showExtended)
			{
				AddPreset(arrayList, 18544, 0x7410);
				AddPreset(arrayList, 18572, 0x743B);
			}
			return arrayList;
		}
		public static ArrayList CreateBorderItems()
		{
			ArrayList arrayList = Holder107.c1e2335350c6377d02a94d53c8e8c9c13();
			double width = Holder037.c1e2335350c6377d02a94d53c8e8c9c13();
			double height = Holder113.c1e2335350c6377d02a94d53c8e8c9c13();
			// At most one item is produced, and only when both values exceed their stored
			// thresholds; otherwise the list comes back empty.
			if (width > PackedData.ReadDouble(18600))
			{
				if (height > PackedData.ReadDouble(18608))
				{
					PlacedItem item = new PlacedItem(width, height, (Stage)PackedData.ReadInt(18616), PackedData.ReadInt(18620), PackedData.ReadInt(18624) != 0, StringTable.GetString(0x7466));
					SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(arrayList, item);
				}
			}
			return arrayList;
		}
		public static ArrayList LoadSavedItems()
		{
			ArrayList arrayList = Holder107.c1e2335350c6377d02a94d53c8e8c9c13();
			ArrayList saved = CacheStore.GetList(StringTable.GetString(0xA08));
			// With no saved list in the cache, an empty list is returned.
			if (saved != null)
			{
				int index = PackedData.ReadInt(18628);
				while (index < SingletonHolder019.cb7165ea8d6e2d44b82f0e32b5e976cf5(saved))
				{
					Dictionary<object, object> dictionary = (Dictionary<object, object>)SingletonHolder0162.cb7165ea8d6e2d44b82f0e32b5e976cf5(saved, index);
					// Width and height are read without a presence check, while resolution, label,
					// unit and orientation each fall back to a stored default when their key is
					// absent.
					double left = (double)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74A5));
					double top = (double)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74B0));
					long scale = PackedData.ReadInt(18632);
					// These key strings must match those used in ToDictionary, or saved entries
					// lose their values on reload.
					if (SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74BD)))
					{
						scale = (long)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74BD));
					}
					// The label falls back to an empty string, not null, so DisplayText still
					// checks its length.
					string str = "";
					if (SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74D2)))
					{
						str = (string)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74D2));
					}
					Stage unit = (Stage)PackedData.ReadInt(18636);
					if (SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74DB)))
					{
						unit = (Stage)(int)(long)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74DB));
					}
					bool flag = PackedData.ReadInt(18640) != 0;
					if (SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74E4)))
					{
						flag = (bool)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74E4));
					}
					PlacedItem item = new PlacedItem(left, top, unit, scale, flag, str);
					// Saved items get their own showSize value, replacing the one the constructor
					// read.
					item.showSize = PackedData.ReadInt(18644) != 0;
					SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(arrayList, item);
					index += PackedData.ReadInt(18648);
				}
			}
			return arrayList;
		}
		public static ArrayList CreateAllItems()
		{
			ArrayList arrayList = Holder107.c1e2335350c6377d02a94d53c8e8c9c13();
			// Order matters: presets first, then saved items, the border item, and the custom-size
			// item last.
			SingletonHolder068.cb7165ea8d6e2d44b82f0e32b5e976cf5(arrayList, CreateFrameItems());
			SingletonHolder068.cb7165ea8d6e2d44b82f0e32b5e976cf5(arrayList, LoadSavedItems());
			SingletonHolder068.cb7165ea8d6e2d44b82f0e32b5e976cf5(arrayList, CreateBorderItems());
			// Built with a null label, so DisplayText never reaches its label branch for this
			// item.
			PlacedItem customSize = new PlacedItem(PackedData.ReadDouble(18652), PackedData.ReadDouble(18660), (Stage)PackedData.ReadInt(18668), PackedData.ReadInt(18672), PackedData.ReadInt(18676) != 0, null);
			// Overrides the constructor's IsCustomSize so this last item can show the fixed
			// custom-size text.
			customSize.IsCustomSize = PackedData.ReadInt(18680) != 0;
			SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(arrayList, customSize);
			return arrayList;
		}
		public static void SaveItem(PlacedItem item)
		{
			// The flag starts from a stored value and is replaced by another stored value on each
			// match; the item is written only if the flag ends false.
			bool flag = (byte)PackedData.ReadInt(18684) != 0;
			// Checks against presets, saved items, the border item and the custom-size item, not just
			// the saved list.
			ArrayList arrayList = PlacedItem.CreateAllItems();
			IEnumerator enumerator = JuncoHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(arrayList);
			try
			{
				while (SingletonHolder13.cb7165ea8d6e2d44b82f0e32b5e976cf5(enumerator))
				{
					PlacedItem existing = (PlacedItem)SingletonHolder123.cb7165ea8d6e2d44b82f0e32b5e976cf5(enumerator);
					// A match needs equal pixel dimensions in either orientation plus equal
					// Resolution; OrientationMatters is ignored. For example, an existing 600x400
					// at 300 matches a new 400x600 at 300.
					if (((existing.WidthPixels == item.WidthPixels && existing.HeightPixels == item.HeightPixels) || (existing.WidthPixels == item.HeightPixels && existing.HeightPixels == item.WidthPixels)) && existing.Resolution == item.Resolution)
					{
						flag = (byte)PackedData.ReadInt(18688) != 0;
					}
				}
			}
			finally
			{
				// The enumerator is disposed even if the loop throws, when it implements
				// IDisposable.
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					SingletonHolder094.cb7165ea8d6e2d44b82f0e32b5e976cf5(disposable);
				}
			}
			if (!flag)
			{
				// The saved list is read again here rather than reused from the check above, then
				// written back whole under the same key.
				ArrayList arrayList2 = CacheStore.GetList(StringTable.GetString(0xA08));
				if (arrayList2 == null)
				{
					arrayList2 = Holder107.c1e2335350c6377d02a94d53c8e8c9c13();
				}
				Dictionary<object, object> value = item.ToDictionary();
				SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(arrayList2, value);
				CacheStore.SetList(StringTable.GetString(0xA08), arrayList2);
			}
		}
		/// <summary>
		/// Produces the dictionary that LoadSavedItems reads back; the unit is stored as an int and
		/// the resolution as a long.
		/// </summary>
		private Dictionary<object, object> ToDictionary()
		{
			Dictionary<object, object> dictionary = SelfHolder009.c1e2335350c6377d02a94d53c8e8c9c13();
			LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74A5), this.widthValue);
			LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74B0), this.heightValue);
			LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74BD), this.Resolution);
			LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74E4), this.OrientationMatters);
			LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74DB), (int)this.unit);
			// The label key is written only for a non-null label longer than a stored threshold,
			// so shorter labels reload as an empty string.
			if (this.label != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(this.label) > PackedData.ReadInt(18692))
			{
				LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, StringTable.GetString(0x74D2), this.label);
			}
			return dictionary;
		}
		public static long GetSideMargin()
		{
			Threshold mode = DisplayContext.c8a9678872dce226a7ac7b02d2b504815();
			// The margin is chosen by display mode: each of two modes has its own stored value,
			// and every other mode shares a third.
			if ((int)mode == PackedData.ReadInt(18696))
			{
				return PackedData.ReadInt(18700);
			}
			if ((int)mode == PackedData.ReadInt(18704))
			{
				return PackedData.ReadInt(18708);
			}
			return PackedData.ReadInt(18712);
		}
		public static int GetColumnCount()
		{
			Threshold mode = DisplayContext.c8a9678872dce226a7ac7b02d2b504815();
			// Either of two modes gives one stored count; every other mode gives the other.
			// GetRowCount follows the same pattern with its own values.
			if ((int)mode == PackedData.ReadInt(18716) || (int)mode == PackedData.ReadInt(18720))
			{
				return PackedData.ReadInt(18724);
			}
			return PackedData.ReadInt(18728);
		}
		public static int GetRowCount()
		{
			Threshold mode = DisplayContext.c8a9678872dce226a7ac7b02d2b504815();
			if ((int)mode == PackedData.ReadInt(18732) || (int)mode == PackedData.ReadInt(18736))
			{
				return PackedData.ReadInt(18740);
			}
			return PackedData.ReadInt(18744);
		}
		/// <summary>
		/// Width and height are kept in the item's own unit, not in pixels; WidthPixels and
		/// HeightPixels convert them on each read.
		/// </summary>
		private double widthValue;

		private double heightValue;

		private Stage unit;

		/// <summary>
		/// Used as the scale in ToPixels and compared directly in the SaveItem match.
		/// </summary>
		public long Resolution;

		public bool OrientationMatters;

		private string label;

		private bool showSize;

		public bool IsCustomSize;
	}
}
