/*
 * Reads a list of 2D vertices counted by a short, not a long. The vertices are followed by an
 * offset vector, a normal, a fit value, two optional distances and two 3×4 transforms.
 * ResolveReferences copies each value onto the TransformedPointListData entity after the base
 * copy.
 */
using System;
using System.Collections.Generic;

using App.Registration;
using CADImport;
using G = DwgObjects.DwgReader;

namespace DwgObjects
{
	[Serializable()]
	class TransformedPointListReader : ItemListObjectReader
	{
		List<DPoint> mVertexCollection;

		bool mHasDistanceToStartVar;
		bool mHasDistanceToEndVar;
		double mDistanceToStart;
		double mDistanceToEnd;

		DPoint mOffsetVector;
		DPoint mBlockNormal;
		int mFit ;

		CADMatrix mBlockTransform;
		CADMatrix mNormalTransform;

		internal override void ResolveReferences(G r_r)
		{
			base.ResolveReferences(r_r);
			TransformedPointListData m = (Entity as TransformedPointListData);

			m.agn = mVertexCollection;
			m.ago = mOffsetVector;
			m.agp = mBlockNormal;
			m.agq = mFit;

			m.agr = mHasDistanceToStartVar;
			m.ags = mDistanceToStart;

			m.agt = mHasDistanceToEndVar;
			m.agu = mDistanceToEnd;

			m.agv = mBlockTransform;
			m.agw = mNormalTransform;
		}

		protected override void NumItems(G r_r)
		{
			ReadObjHeader(r_r);
			ItemCount = r_r.ReadBS(ref r_r.pointer);
		}

		protected override void ReadItems(G r_r)
		{
			mVertexCollection = new List<DPoint>();
			for (int i = 0; i < ItemCount; i++)
			{
				mVertexCollection.Add(r_r.Read2RD(ref r_r.pointer));
			}

			mOffsetVector = r_r.Read3D(ref r_r.pointer);
			mBlockNormal = r_r.Read3D(ref r_r.pointer);
			mFit = r_r.ReadBS(ref r_r.pointer);
			// Each distance is present only when its short equals 1; otherwise it keeps its
			// default of 0.
			mHasDistanceToStartVar = r_r.ReadBS(ref r_r.pointer) == 1;
			if (mHasDistanceToStartVar)
			{
				mDistanceToStart = r_r.ReadBD(ref r_r.pointer);
			}

			mHasDistanceToEndVar = r_r.ReadBS(ref r_r.pointer) == 1;
			if (mHasDistanceToEndVar)
			{
				mDistanceToEnd = r_r.ReadBD(ref r_r.pointer);
			}

			mBlockTransform = ReadTransform(r_r);
			mNormalTransform = ReadTransform(r_r);
		}

		/// <summary>
		/// Each of three rows holds four doubles. The first three go to Data[i], Data[i+4] and
		/// Data[i+8], and the fourth goes to Data[i+12]; row 1 fills indices 1, 5, 9 and 13.
		/// Indices 3, 7, 11 and 15 keep the values set by the CADMatrix constructor.
		/// </summary>
		protected CADMatrix ReadTransform(G r_r)
		{
			CADMatrix m;
			m = new CADMatrix();
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					m.Data[(uint)(i + j * 4)] = r_r.ReadBD(ref r_r.pointer);
				}
				m.Data[(uint)(i + 12)] = r_r.ReadBD(ref r_r.pointer);				
			}

			return m;
		}
	}
}
