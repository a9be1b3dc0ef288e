/*
 * Converts GDS structures into CAD blocks, layers and layouts. LoadFromStream reads the stream
 * with GdsReader and passes its structures to LoadFromStructureList. That method finds the
 * structures no other structure references and creates one block per structure and one layer per
 * distinct layer number. It then converts each structure's entities into its block, prepares
 * blocks depth-first, and gives each unreferenced structure its own layout. The slref dictionary
 * and the structsPS list are shared between these steps, so FindParentsAndTop must run before
 * getStructuresNames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CADImport.FaceModule;
using CADImport.GDS;
using System.Drawing;
using GdsElements;


namespace CADImport.GDS
{
	[Serializable()]
	public class GDSImage: CADImage
	{
		/// <summary>
		/// Static, so the setting is shared by every instance.
		/// </summary>
		private static bool importClosedPoly = false;
		internal double fileScale;
		internal int fontSize = 12;
		Dictionary<string, CADBlock> slref;
		private List<GDSStructure> gdsstructs;
		/// <summary>
		/// Structures not referenced by any other structure; each becomes a layout.
		/// </summary>
		private List<GDSStructure> structsPS;

		public GDSImage()
			: base()
		{
			Painter = new GdsPainter();
			Converter.SHXSettings.UseSHXFonts = false;
			IsShowLineWeight = false;
			structsPS = new List<GDSStructure>();
		}

		internal override double GetYScale()
		{
			// DoScale2D refreshes the painter context before its y scale is read.
			CADConst.DoScale2D(ref Painter.DwgContext);
			return Painter.DwgContext.yScale * ach;
		}

		public List<GDSStructure> GDSStructures
		{
			get { return gdsstructs; }
			set { gdsstructs = value; }
		}

		public static bool ImportClosedPoly
		{
			get { return importClosedPoly; }
			set { importClosedPoly = value; }
		}

		public int DefaultFontSize
		{
			get { return fontSize; }
			set { fontSize = value; }
		}

		public void LoadFromStructureList(List<GDSStructure> structures)
		{
			gdsstructs = structures;
			// Must precede getStructuresNames, which marks blocks whose structure is already in
			// structsPS as paper space.
			FindParentsAndTop(structures);
			getStructuresNames(structures);

			// new layers
			List<byte> GDSlayers = new List<byte>();
			for (int i = 0; i < structures.Count; i++)
			{
				for (int j = 0; j < structures[i].Entities.Count; j++)
				{
					byte GDSLayer = structures[i].Entities[j].Layer;
					if (!GDSlayers.Contains(GDSLayer))
						GDSlayers.Add(GDSLayer);
				}
			}
			AddLayersFromList(GDSlayers);
			Converter.LayerByName("0").Color = CADConst.clNone; // LayerZeroColor


			// main objects
			for (int i = 0; i < structures.Count; i++)
			{
				CADBlock block;
				if (slref.TryGetValue(structures[i].Name, out block))
				{
					AddBlockObjects(structures[i], block);
				}

			}

			// Runs after all blocks are filled, so inserts see their referenced block's entities.
			foreach (KeyValuePair<string, CADBlock> pair in slref)
				CheckRecursive(pair.Value);

			// now fill layouts - by modelspace and PS blocks
			// 1. first layout for TOP level

			Converter.Layouts[0].PaperSpaceBlock = Converter.BlockByName(structsPS[0].Name);
			// Layout 0 gets the first unreferenced structure, layout 1 the second, and any further
			// ones get new layouts.
			Converter.Layouts[0].Name = structsPS[0].Name;
			Converter.Loads(Converter.Layouts[0]);

			// 2. second for TOP level + 1
			if (structsPS.Count > 1)
			{
				Converter.Layouts[1].PaperSpaceBlock = Converter.BlockByName(structsPS[1].Name);
				Converter.Layouts[1].Name = structsPS[1].Name;
				Converter.Loads(Converter.Layouts[1]);

				//3. others
				for (int i = 2; i < structsPS.Count; i++)
				{
					CADLayout tmplayout = new CADLayout();

					tmplayout.PaperSpaceBlock = Converter.BlockByName(structsPS[i].Name);
					tmplayout.Name = structsPS[i].Name;

					Converter.Loads(tmplayout);

					Converter.AddLayout(tmplayout);
				}
			}

			GetExtents();
		}

		public override void LoadFromStream(Stream stream)
		{
			GdsReader gr = new GdsReader();
			if (!gr.Read(stream)) return;
			fileScale = gr.DbUnits;
			gdsstructs = gr.Structures;

			SetCurrentLayout(0); // TOP - default

			LoadFromStructureList(gdsstructs);
		}

		private void CheckRecursive(CADBlock block)
		{
			// Already prepared blocks are skipped, so a block shared by several inserts is loaded
			// once per pass.
			if (block.prepared) return;

			foreach (CADEntity ent in block.Entities)
			{
				if (ent.IsInsert)
				{
					CheckRecursive((ent as CADInsert).Block);
					// The referenced block is prepared first, so the insert loads against a
					// finished block.
					ent.Loaded(Converter);
				}

			}
			block.Loaded(Converter);
		}

		private void AddBlockObjects(GDSStructure str, CADBlock block)
		{
			for (int j = 0; j < str.Entities.Count; j++)
			{
				CADEntity cadent = addobj(str.Entities[j]);
				if (cadent != null)
				{
					if (cadent.IsInsert)
					{ // ReAdd
						(cadent as CADInsert).Block.prepared = false;
						block.SpecEntity |= (cadent as CADInsert).Block.SpecEntity;
					}
					if(cadent.EntType == EntityType.Text)
						block.SpecEntity |= ((cadent as CADText).BaseHeight == 0);
					block.AddEntity(cadent);
				}
			}
		}

		private CADEntity addobj(GDSObject obj)
		{
			CADEntity cadent = null;
			try
			{
				// Any exception is discarded; the method returns whatever cadent holds at that
				// point, which is null if the conversion itself failed.
				cadent = obj.ToCADEntity(Converter);
				if (cadent != null)
				{
					cadent.Color = CADConst.clByLayer;
					cadent.Layer = Converter.LayerByName(obj.Layer.ToString());
					cadent.Loaded(Converter);
				}
			}
			catch
			{

			}
			return cadent;
		}

		private void FindParentsAndTop(List<GDSStructure> list)
		{
			List<GDSStructure> possibleStructs = new List<GDSStructure>(list);
			//find parents and remove
			for (int i = 0; i < list.Count; i++)
			{
				for (int j = 0; j < list[i].Entities.Count; j++)
				{
					GDSStructureReference strObject = list[i].Entities[j] as GDSStructureReference;
					if (strObject != null)
					{
						for (int k = 0; k < possibleStructs.Count; k++)
						{
							// A structure named by any reference is removed, so only unreferenced
							// ones remain.
							if (possibleStructs[k].Name == strObject.StructName)
								possibleStructs.RemoveAt(k);
						}
					}
				}
			}
			structsPS.AddRange(possibleStructs);
		}

		private void AddLayersFromList(List<byte> layernames)
		{
			foreach (byte gdslayer in layernames)
			{
				CADLayer newlayer = new CADLayer();
				newlayer.Name = gdslayer.ToString();
				// Layer colour comes from index layer+1, with alpha forced to 255; for example,
				// layer 0 uses index 1.
				Color ccc = CADConverter.IntToColor(gdslayer + 1);
				newlayer.Color = Color.FromArgb(255, ccc);
				newlayer.Loaded(Converter);

				Converter.layerTable.AddEntity(newlayer);
			}
		}

		private void getStructuresNames(List<GDSStructure> structnames)
		{
			slref = new Dictionary<string, CADBlock>();
			for (int i = 0; i < structnames.Count; i++)
			{
				CADBlock tmpBlock = new CADBlock();
				tmpBlock.Name = structnames[i].Name;
				Converter.GetSection(ConvSection.Blocks).AddEntity(tmpBlock);

				// A repeated structure name makes Dictionary.Add throw ArgumentException.
				slref.Add(tmpBlock.Name, tmpBlock);
				if (structsPS.Contains(structnames[i]))
					tmpBlock.SpecPaperSpace = true;
			}
		}
	}
}
