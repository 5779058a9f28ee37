/*
 * Base mesh effect that recolours every vertex of a UI graphic: it first measures the axis-aligned
 * bounds of all vertex positions, then asks the subclass for a colour per vertex from its position
 * inside those bounds. Both ModifyMesh overloads leave the mesh untouched while the component is
 * inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class GradientText : BaseMeshEffect
{
	protected GradientText()
	{
	}

	public override void ModifyMesh(VertexHelper helper)
	{
		if (!IsActive())
		{
			return;
		}

		// The triangle stream is read only to measure bounds; colours are then written straight to
		// the helper's own vertices by index.
		var vertexList = new List<UIVertex>();
		helper.GetUIVertexStream(vertexList);

		var bounds = new Rect();
		GetVertexListStats(vertexList, ref bounds);

		var temp = new UIVertex
		{
		};

		int count = helper.currentVertCount;
		for (int i = 0; i < count; ++i)
		{
			helper.PopulateUIVertex(ref temp, i);
			temp.color = GetVertexColorFromPosition(temp.position, bounds);
			helper.SetUIVertex(temp, i);
		}
	}

	public override void ModifyMesh(Mesh mesh) {
		if (!IsActive())
		{
			return;
		}

		// The mesh is expanded into a triangle stream, recoloured, and written back through a
		// fresh VertexHelper that rebuilds the mesh from that stream.
		List<UIVertex> vertexList = new List<UIVertex>();
		using (var helper = new VertexHelper(mesh))
		{
			helper.GetUIVertexStream(vertexList);
		}

		Rect bounds = new Rect();
		GetVertexListStats(vertexList, ref bounds);

		int count = vertexList.Count;
		for (int i = 0; i < count; ++i) {
			UIVertex vert = vertexList[i];
			vert.color = GetVertexColorFromPosition(vert.position, bounds);
			vertexList[i] = vert;
		}

		using(VertexHelper helper = new VertexHelper()) {
			helper.AddUIVertexTriangleStream(vertexList);
			helper.FillMesh(mesh);
		}
	}

	private void GetVertexListStats(List<UIVertex> vertexList, ref Rect textBounds)
	{
		int count = vertexList.Count;
		// With no vertices the rect keeps its default zero values.
		if (count < 1)
		{
			return;
		}

		textBounds.xMin = vertexList[0].position.x;
		textBounds.xMax = vertexList[0].position.x;
		textBounds.yMin = vertexList[0].position.y;
		textBounds.yMax = vertexList[0].position.y;

		for (int i = 1; i < count; ++i)
		{
			float x = vertexList[i].position.x;
			// The bounds start at the first vertex, so min never exceeds max and a coordinate
			// cannot be both above the maximum and below the minimum; one else-if is enough.
			if (x > textBounds.xMax)
			{
				textBounds.xMax = x;
			}
			else if (x < textBounds.xMin)
			{
				textBounds.xMin = x;
			}

			float y = vertexList[i].position.y;
			if (y > textBounds.yMax)
			{
				textBounds.yMax = y;
			}
			else if (y < textBounds.yMin)
			{
				textBounds.yMin = y;
			}
		}
	}

	protected abstract Color32 GetVertexColorFromPosition(Vector3 vertexPosition, Rect textBounds);
}
