/*
 * Plays a burst of red-packet icons flying from OffsetGo's position to ToPosRTF along quadratic
 * Bézier curves. When advertising is on, OpenPanel starts a coroutine that spawns 28 clones 0.03 s
 * apart on alternating sides. A timer rotates, scales and moves each clone for one second and then
 * destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class RedAnimationPage : MonoSingleton<RedAnimationPage>
{
    public RectTransform RedItem;
    public RectTransform ToPosRTF;
    public GameObject OffsetGo;

    protected override void Construct()
    {
        OffsetGo.SetActive(false);
    }

    public void OpenPanel()
    {
        if (Script.ConfigInfo.Advertising)
        {
            this.OffsetGo.SetActive(true);
            StartCoroutine(CreateAllAni());
        }
    }

    IEnumerator CreateAllAni()
    {
        for (int i = 0; i < 28; i++)
        {
            // Even i curves out to the right (+1) and odd i to the left (-1).
            CreateAnimation(i%2==0? 1:-1);
            yield return new WaitForSeconds(0.03f);
        }
    }


    public void CreateAnimation(int Symbol)//大于0右边小于左边
    {
        var item = Instantiate(this.RedItem, OffsetGo.transform);
        //球的飞行总时间
        float duration = 1.0f;

        Vector3 P1 = MidPosCalc(Symbol);
        Vector3 P0 = OffsetGo.transform.position;
        Vector3 P2 = ToPosRTF.transform.position;
        var startRotation = Quaternion.Euler(0, 0, Random.Range(-180, 180));
        item.rotation = startRotation;
        item.localScale = new Vector3(0.8f,0.8f,0.8f);
        Timer.Register(duration, () =>
            {
                Destroy(item.gameObject);
            },
            f =>
            {
                // t runs from 0 to 1 over the one-second flight. Scale grows from 0.8 to 1 while t
                // is below 0.3, holds, then shrinks back to 0.8 from t 0.5 to 1. Rotation eases
                // from the random start to upright.
                var t = f / duration;
                item.rotation = Quaternion.Lerp(startRotation, Quaternion.identity, t);
                item.transform.position = Bezier_2(P0, P1, P2, t);
                if (t > 0.5F)
                {
                    item.localScale = Vector3.Lerp(Vector3.one, new Vector3(0.8f,0.8f,0.8f), (t-0.5f)/0.5f);
                }

                if (t < 0.3)
                {
                    item.localScale = Vector3.Lerp(new Vector3(0.8f, 0.8f, 0.8f), Vector3.one,t/0.3f);
                }
            });
    }
    /// <summary>
    /// Places the control point on the perpendicular bisector of the start and end: K is the
    /// start-to-end slope and -1/K the perpendicular slope through the midpoint Pm. The x offset is
    /// 1 to 5 units right for a positive Symbol and 0 to 3 units left otherwise. For example, Pm
    /// (0,0), K 1 and x 2 give the control point (2,-2).
    /// </summary>
    public Vector3 MidPosCalc(int Symbol)
    {

        Vector2 p2 = new Vector2(ToPosRTF.transform.position.x, ToPosRTF.transform.position.y);
        Vector2 p0 = new Vector2(OffsetGo.transform.position.x, OffsetGo.transform.position.y);
        float K = (p2.y - p0.y) / (p2.x - p0.x);

        Vector2 Pm = new Vector2((p2.x + p0.x) / 2, (p2.y + p0.y) / 2);
        float x;

        if (Symbol<0)
        {
            x = Pm.x + Random.Range(0f, 3f) * Symbol;
        }
        else
        {
            x = Pm.x + Random.Range(1f, 5f) * Symbol;
        }
        float y = -1f / K * (x - Pm.x) + Pm.y;
        return new Vector3(x, y, 0);

    }
    /// <summary>
    /// Nested-lerp form of (1-t)²p0 + 2t(1-t)p1 + t²p2: t 0 gives p0, t 1 gives p2, and t 0.5 gives
    /// 0.25p0 + 0.5p1 + 0.25p2.
    /// </summary>
    public static Vector3 Bezier_2(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        return (1 - t) * ((1 - t) * p0 + t * p1) + t * ((1 - t) * p1 + t * p2);
    }

    protected override void Release()
    {
        
    }
}
