/*
 * Bends a UI Text mesh by moving each four-vertex quad in x and z away from the middle quad, so
 * quads further from the centre sit further sideways and deeper. ModifyMesh reads each quad into
 * one reused TextDotModel and shifts it with a translation matrix in SetPos. It then adds a fixed
 * z offset to two of the quad's vertices and writes the quad back.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextDotModel
{
    public UIVertex lb;
    public UIVertex lt;
    public UIVertex rt;
    public UIVertex rb;
}

public class CircleText : BaseMeshEffect
{
    /// <summary>
    /// 文本间距
    /// </summary>
    [SerializeField] private float numPosx = 20f;
    /// <summary>
    /// 文本高度
    /// </summary>
    [SerializeField] private float numPosz = 10f;
    /// <summary>
    /// numRosY is added to the z of lt and rt on quads after the middle one, and to lb and rb on
    /// quads before it.
    /// </summary>
    [SerializeField] private float numRosY = 10f;
    /// <summary>
    /// sinA is passed straight to Mathf.Sin, so it is read as radians, and every vertex gets
    /// numPosz times that sine added to z.
    /// </summary>
    [Range(-1, 1)]
    [SerializeField] private float sinA;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        // One model is reused for every quad, because PopulateUIVertex overwrites all four of its
        // vertices each time.
        TextDotModel textDotModel = new TextDotModel();

        // With n = vertex count / 8 (half the quad count), this loop takes quads n+1 onward. For 5
        // quads (20 vertices), n = 2, so quads 3 and 4 move 1 and 2 steps of numPosx, the next
        // loop moves quads 1 and 0 by -1 and -2, and quad 2 stays put.
        for (int i = (vh.currentVertCount / 8) + 1; i < (vh.currentVertCount / 4); i++)
        {
            PopulateUIVertex(vh, i * 4, ref textDotModel);
            Matrix4x4 matrix4X4 = Matrix4x4.TRS(new Vector3((i - vh.currentVertCount / 8) * numPosx, 0, (i - vh.currentVertCount / 8) * numPosz), Quaternion.identity, Vector3.one);
            SetPos(matrix4X4, textDotModel);
            textDotModel.lt.position.z += numRosY;
            textDotModel.rt.position.z += numRosY;

            SetUIVertex(vh, i * 4, textDotModel);
        }

        for (int i = (vh.currentVertCount / 8) - 1; i >= 0; i--)
        {
            PopulateUIVertex(vh, i * 4, ref textDotModel);
            Matrix4x4 matrix4X4 = Matrix4x4.TRS(new Vector3(-(vh.currentVertCount / 8 - i) * numPosx, 0, (vh.currentVertCount / 8 - i) * numPosz), Quaternion.identity, Vector3.one);
            SetPos(matrix4X4, textDotModel);
            textDotModel.lb.position.z += numRosY;
            textDotModel.rb.position.z += numRosY;

            SetUIVertex(vh, i * 4, textDotModel);
        }
    }

    private void PopulateUIVertex(VertexHelper vh, int index, ref TextDotModel textDotModel)
    {
        vh.PopulateUIVertex(ref textDotModel.lb, index);
        vh.PopulateUIVertex(ref textDotModel.lt, index + 1);
        vh.PopulateUIVertex(ref textDotModel.rt, index + 2);
        vh.PopulateUIVertex(ref textDotModel.rb, index + 3);
    }

    private void SetPos(Matrix4x4 transform, TextDotModel textDotModel)
    {
        textDotModel.lb.position = transform.MultiplyPoint(textDotModel.lb.position);
        textDotModel.lt.position = transform.MultiplyPoint(textDotModel.lt.position);
        textDotModel.rt.position = transform.MultiplyPoint(textDotModel.rt.position);
        textDotModel.rb.position = transform.MultiplyPoint(textDotModel.rb.position);
        textDotModel.lb.position.z = textDotModel.lb.position.z + numPosz * Mathf.Sin(sinA);
        textDotModel.rb.position.z = textDotModel.rb.position.z + numPosz * Mathf.Sin(sinA);
        textDotModel.lt.position.z = textDotModel.lt.position.z + numPosz * Mathf.Sin(sinA);
        textDotModel.rt.position.z = textDotModel.rt.position.z + numPosz * Mathf.Sin(sinA);
    }

    private void SetUIVertex(VertexHelper vh, int index, TextDotModel textDotModel)
    {
        vh.SetUIVertex(textDotModel.lb, index);
        vh.SetUIVertex(textDotModel.lt, index + 1);
        vh.SetUIVertex(textDotModel.rt, index + 2);
        vh.SetUIVertex(textDotModel.rb, index + 3);
    }
}
