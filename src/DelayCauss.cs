using UnityEngine;

public class DelayCauss : MonoBehaviour {

    public void DelayCossMatColor() {
        // Only forwards to PicsEffectMgr.me.CossApla and keeps no state.
        PicsEffectMgr.me.CossApla();
    }
}
