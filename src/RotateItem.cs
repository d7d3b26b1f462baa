/*
 * Drives one picture tile in a two-row carousel. OnSpawn places the tile, TweenMove animates it
 * between the DOWN and UP rows, and ChangeTextureDirect swaps its texture without moving it; a
 * click copies it into a centered, spinning view. Row slots come from PicsEffectMgr by row and
 * index, and each finished rotation tween decrements tweenChangeCount. Moving up doubles the index
 * so the down row interleaves into twice as many up slots, and moving down halves it, hiding the
 * odd ones. All items share the static virIndex texture cursor.
 */
using DG.Tweening;
using UnityEngine;

public class RotateItem : MonoBehaviour
{
    public RotateItemPosType posStatus;
    /// <summary>
    /// -1 until SetIndex first sets it; after that only TweenMove changes it.
    /// </summary>
    private int m_index = -1;
    public bool hiden;
    public MeshRenderer mp;
    public MeshFilter meshFilter;
    public MeshFilter coverFilter;
    public GameObject cover;
    public int curShowIndex ;

    private Quaternion spawnRotation;

    /// <summary>
    /// Shared by all items. Each Up move or Up texture change takes the next texture and wraps to 0
    /// at the end of the list.
    /// </summary>
    static int virIndex = 0;
    public void SetIndex(int index)
    {
        // Only the first call takes effect, so later spawns keep the original slot index.
        if (m_index == -1)
        {
            m_index = index;
        }
    }
   
    // 当前下标
    public void OnSpawn(int texIndex,float angle, Vector3 localPos,int index,RotateItemPosType itemPosType,bool state = true)
    {
        if(mp != null)
        {
            // Reading material gives this renderer its own material copy, so the later
            // sharedMaterial writes change only this item.
            mp.material.mainTexture = PicsEffectMgr.me.effectTextures[texIndex];
            curShowIndex = texIndex;
            // Starts fully transparent; DOCrossAlpha fades the tile in.
            mp.material.SetColor("_Color",new Color(1,1,1,0));
            transform.localPosition = localPos;
            transform.localRotation = Quaternion.Euler(0,angle,0);
            spawnRotation = transform.localRotation;
            // Only the DOWN row shows child 0; MOVING leaves the meshes unchanged.
            if(itemPosType == RotateItemPosType.UP)
            {
                meshFilter.mesh = PicsEffectMgr.me.upMesh;
                coverFilter.mesh = PicsEffectMgr.me.upMesh;
                transform.GetChild(0).gameObject.SetActive(false);
            }
            else if(itemPosType == RotateItemPosType.DOWN)
            {
                meshFilter.mesh = PicsEffectMgr.me.downMesh;
                coverFilter.mesh = PicsEffectMgr.me.downMesh;
                transform.GetChild(0).gameObject.SetActive(true);

            }
            SetIndex(index);
            // hiden is always the inverse of the active state set here.
            hiden = !state;
            gameObject.SetActive(state);
        }
    }

    public void DOCrossAlpha()
    {
        // Fades alpha to 1 over 1 second.
        mp.material.DOFade(1, 1);
    }



    public void TweenMove(RotateItemTween dir,int curGroup)
    {
        switch(dir)
        {
            case RotateItemTween.Up:
                // 如果是隐藏的，显示
                if(hiden)
                {
                    // A hidden item comes back with the odd index 2i+1 and a visible one takes 2i.
                    // For example, visible 2 becomes 4 and hidden 2 becomes 5, filling the gaps
                    // left by the last Down move.
                    gameObject.SetActive(true);
                    hiden = false;
                    //由下往上 剔除掉的下标大位数自动加1
                    m_index = m_index * 2 + 1;
                    
                }
                else
                {
                    m_index = m_index * 2;
                   
                }
                
                // Each moving item takes the next texture, so the order follows the order in which
                // items are moved.
                virIndex++;
                if(virIndex>=PicsEffectMgr.me.effectTextures.Count)
                {
                    virIndex = 0;
                }
                mp.sharedMaterial.mainTexture = PicsEffectMgr.me.effectTextures[virIndex];
                curShowIndex = virIndex;
                meshFilter.mesh = PicsEffectMgr.me.upMesh;
                coverFilter.mesh = PicsEffectMgr.me.upMesh;
                coverFilter.gameObject.SetActive(true);
                cover.SetActive(false);
                 // Without slot info the item neither moves nor decrements tweenChangeCount.
                 PicsEffectMgr.PicInfo info = PicsEffectMgr.me.GetPicInfoByPosAndIndex(RotateItemPosType.UP, m_index);
                  if (info != null)
                  {
                      transform.DOLocalMove(info.localPos, PicsEffectMgr.me.easeTime).SetEase(PicsEffectMgr.me.tweenEaseType);

                      transform.DOLocalRotateQuaternion(Quaternion.Euler(0,info.angle,0), PicsEffectMgr.me.easeTime).OnComplete(delegate ()
                      {
                          PicsEffectMgr.me.tweenChangeCount--;
                      });
                  }
                
                break;
            case RotateItemTween.Down:
                
                // 单数全部隐藏
                
                if(m_index %2 != 0)
                {
                    // Odd indices hide and map to (i-1)/2, and even ones map to i/2; for example,
                    // 5 hides at 2 and 4 shows at 2. Hidden items still tween to their down slot.
                    gameObject.SetActive(false);
                    hiden = true;
                    //普通单数类下滑 下标右移 减一除以2；
                    m_index = (m_index-1)/2;
                }
                else
                {
                    m_index = m_index/2;
                    
                    // 显示
                    curShowIndex = curGroup * 6 + m_index;
                    // The texture index is curGroup*6 + slot, wrapped by the texture count. For
                    // example, group 2 and slot 3 with 10 textures give 15, which wraps to 5. Both
                    // branches set virIndex to it, so the next Up continues after it.
                    if(curShowIndex > PicsEffectMgr.me.effectTextures.Count - 1)
                    {

                        curShowIndex = curShowIndex % PicsEffectMgr.me.effectTextures.Count;
                        virIndex = curShowIndex;
                        mp.sharedMaterial.mainTexture = PicsEffectMgr.me.effectTextures[curShowIndex];
                    }
                    else
                    {
                        virIndex = curShowIndex;
                        mp.sharedMaterial.mainTexture = PicsEffectMgr.me.effectTextures[curShowIndex];
                    }
                    
                    // 不容易出现顺序错乱的问题
                }
                meshFilter.mesh = PicsEffectMgr.me.downMesh;
                 coverFilter.mesh = PicsEffectMgr.me.downMesh;
                // In the DOWN row the cover shows and coverFilter's object hides, the reverse of
                // UP.
                coverFilter.gameObject.SetActive(false);
                cover.SetActive(true);
                PicsEffectMgr.PicInfo info1 = PicsEffectMgr.me.GetPicInfoByPosAndIndex(RotateItemPosType.DOWN, m_index);
                
                if (info1 != null)
                {
                    
                    // 改成下落的方式
                    transform.DOLocalMove(info1.localPos, PicsEffectMgr.me.easeTime).SetEase(PicsEffectMgr.me.tweenEaseType);
                    transform.DOLocalRotateQuaternion(Quaternion.Euler(0, info1.angle, 0), PicsEffectMgr.me.easeTime).OnComplete(delegate (){

                        PicsEffectMgr.me.tweenChangeCount--;
                        // Child 0 reappears only after the rotation tween ends.
                        transform.GetChild(0).gameObject.SetActive(true);
                    });
                    
                }
                // 表示到下面了
                break;
            default:
                break;

        }
    }

    /// <summary>
    /// Applies TweenMove's texture choice without moving or re-indexing; Down changes only visible
    /// items and uses their current index.
    /// </summary>
    public void ChangeTextureDirect(RotateItemTween dir,int curGroup)
    {
        switch(dir)
        {
            case RotateItemTween.Up:
                 virIndex++;
                if(virIndex>=PicsEffectMgr.me.effectTextures.Count)
                {
                    virIndex = 0;
                }
                mp.sharedMaterial.mainTexture = PicsEffectMgr.me.effectTextures[virIndex];
                curShowIndex = virIndex;
                break;
            case RotateItemTween.Down:
                if(!hiden)
                {
                    curShowIndex = curGroup * 6 + m_index;
                    if(curShowIndex > PicsEffectMgr.me.effectTextures.Count - 1)
                    {
                        curShowIndex = curShowIndex % PicsEffectMgr.me.effectTextures.Count;
                        virIndex = curShowIndex;
                        mp.sharedMaterial.mainTexture = PicsEffectMgr.me.effectTextures[curShowIndex];
                    }
                    else
                    {
                        virIndex = curShowIndex;
                        mp.sharedMaterial.mainTexture = PicsEffectMgr.me.effectTextures[curShowIndex];
                    }
                }
                break;
        }
    }

    // 被客户端截取之后调用此函数
    
    public void ShowCenterByClient()
    {
        // Takes the same path as a mouse click on the item.
        OnMouseDown();
    }

    void OnMouseDown()
    {
        // Does nothing while another item is selected.
        if(PicsEffectMgr.me.curSelectedItem == null)
        {
            PicsEffectMgr.me.curSelectedItem = this;
            var centerObj = Resources.Load<GameObject>("Prefab/CenterSelected");
            if(centerObj)
            {
                PicsEffectMgr.me.ChangeTweenOnSelected(false);
                Vector3 spawnPos = this.transform.position;
                // Projects the item through the effect camera, then back through the main camera
                // at the desk's depth, so the copy appears where the item is seen but at the
                // desk's distance.
                Vector3 screenPos = PicsEffectMgr.me.effectCamera.WorldToScreenPoint (spawnPos);
                screenPos.z = CameraDeviceMgr.instance.desk.transform.localPosition.z;   // 当前桌子离摄像机的距离
                spawnPos = Camera.main.ScreenToWorldPoint(screenPos);
                PicsEffectMgr.me.curCenterObj = Object.Instantiate(centerObj, spawnPos, Quaternion.Euler(-25, 180, 0));
                // The copy shares the item's current texture.
                PicsEffectMgr.me.curCenterObj.GetComponent<MeshRenderer>().sharedMaterial.mainTexture = mp.sharedMaterial.mainTexture;
                // The original scale, read before the scale tween, is passed to Occur.
                var scale = PicsEffectMgr.me.curCenterObj.transform.localScale;
                PicsEffectMgr.me.curCenterObj.transform.DOLocalMove(CameraDeviceMgr.instance.centerSelectRootPos.position, 0.2f).SetEase(Ease.Linear);
                // When the 0.3 s scale-up to 6 ends, the copy starts spinning, and its RotateSelf
                // is added to PicsEffectMgr._rotateSelves.
                PicsEffectMgr.me.curCenterObj.transform.DOScale(new Vector3(6,6,6),0.3f).SetEase(Ease.OutBack).OnComplete(delegate ()
                    {
                        RotateSelf rotSelf = PicsEffectMgr.me.curCenterObj.GetComponent<RotateSelf>();
                        // 自动转起来
                        rotSelf.StartRotate();
                        CenterSelectedMgr.me.Occur(spawnPos,scale);
                        PicsEffectMgr.me._rotateSelves.Add(rotSelf);
                    });

            }
        }
    }
    
}
