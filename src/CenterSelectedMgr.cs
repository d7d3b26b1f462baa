/*
 * Controls the enlarged centre picture. Occur records where the picture came from and marks
 * PicsEffectMgr's big view as active. HandleChangeTexture cross-fades it to another image from
 * PicsEffectMgr or PadMgr. HideByClient tweens it back, tells the client and hands the clean-up to
 * PicsEffectMgr. The class listens for touch pointers and hides the picture when a touch misses
 * it; isShowing guards Occur and HideByClient so each runs once per show.
 */
using DG.Tweening;
using LordeTra.MettingPro;
using UnityEngine;

public class CenterSelectedMgr : MonoBehaviour {
    /// <summary>
    /// Set in Awake.
    /// </summary>
    public static CenterSelectedMgr me;
    private Vector3 originPos;
    private Vector3 originScale;
    private bool isShowing;
    public bool isShow{
        get{ return isShowing; }
    }

    private RotateSelf self;
    MeshRenderer meshRenderer;

    // Use this for initialization
    void Awake () {
        me = this;
        self = GetComponent<RotateSelf>();
        meshRenderer = GetComponent<MeshRenderer>();
        // Subscribed here and removed in OnDestroy so that the touch manager stops calling into
        // this object once it is destroyed.
        TouchScript.Core.TouchManagerInstance.Instance.PointersAdded += HandleTouchDown;
    }

    private void OnDestroy()
    {
        DOTween.Kill(gameObject);
        TouchScript.Core.TouchManagerInstance.Instance.PointersAdded -= HandleTouchDown;
    }

    public void Occur(Vector3 pos, Vector3 scale) {
        if (isShowing) return;
        PicsEffectMgr.me.isBigShowing = true;
        originPos = pos;
        originScale = scale;
        isShowing = true;
        // Uses sharedMaterial, so the colour reset applies to every renderer that shares this
        // material.
        meshRenderer.sharedMaterial.color = new Color(1, 1, 1, 1);
    }

    public void HandleChangeTexture(int texIndex, int from = 1, bool useWWW = false)
    {
        // A fade still running on the material is killed so that two texture swaps can't overlap.
        DOTween.Kill(meshRenderer.sharedMaterial);
        meshRenderer.sharedMaterial.DOFade(0.5f, 0.3f).OnComplete(()=> {
            if (from == 1)
            {
                // texIndex is 1-based: 1 selects effectTextures[0]. The from value 1 picks
                // PicsEffectMgr's textures and 2 picks PadMgr's.
                meshRenderer.sharedMaterial.mainTexture = PicsEffectMgr.me.effectTextures[texIndex -1];
            }
            else if (from == 2) {
                if (useWWW)
                {
                    // Stopping earlier coroutines on this object leaves only the latest remote
                    // load running.
                    StopAllCoroutines();
                    StartCoroutine(PadMgr.me.GetRemoteUrlTextureWithShare(meshRenderer, texIndex-1));
                }
                else
                {
                    meshRenderer.sharedMaterial.mainTexture = PadMgr.me.effectTexs[texIndex - 1];
                }
            }
            
            // Fades back up over 0.3 s, so a swap takes 0.6 s in total.
            meshRenderer.sharedMaterial.DOFade(1, 0.3f);
        });
    }

    public void HideByClient() {
        if (!isShowing) return;
        PicsEffectMgr.me.isBigShowing = false;

        // The move and the scale run together for 0.5 s, and the clean-up waits for the scale to
        // finish.
        transform.DOMove(originPos, 0.5f);
        NetManager.me.SendToClient2Small();
        transform.DOScale(originScale, 0.5f).OnComplete(() =>{
            PicsEffectMgr.me.DestroyCenter();
            //还原神态的动态
            PicsEffectMgr.me.ChangeTweenOnSelected(true);
        });
        // Cleared at once, before the tweens end, so Occur can start again during the shrink.
        isShowing = false;
    }

    public void HandleTouchDown(object sender, TouchScript.PointerEventArgs eventArgs)
    {
        // Only real touch pointers count; mouse and other pointer types are ignored.
        foreach (var touch in eventArgs.Pointers)
        {
            if (touch.Type == TouchScript.Pointers.Pointer.PointerType.Touch)
            {
                Ray ray = Camera.main.ScreenPointToRay(touch.Position);
                RaycastHit hit;
                bool isHit = false;
                //射线是否打在即将出现的照片上
                if (Physics.Raycast(ray, out hit, 1000))
                {
                    if (hit.transform == this.transform)
                    {
                        isHit = true;
                        // A hit ends the loop, so later pointers in the same event are not
                        // checked.
                        break;
                    }
                }

                // A touch that hits something else, or nothing within 1000 units, hides the
                // picture; HideByClient returns at once if nothing is showing.
                if (!isHit)
                {
                    HideByClient();
                }
            }
        }
    }
}
