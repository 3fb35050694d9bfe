/*
 * Static helpers for Unity GameObjects and FairyGUI components: finding a child, destroying or
 * showing and hiding direct children, moving a transform, playing an Animator or Animation clip
 * and tinting a renderer's color. Each method acts on one object and keeps no state, and most of
 * them return quietly when given a null object.
 */
using UnityEngine;
using FairyGUI;

public class GameObjectUtils 
{
    /// <summary>
    /// 获取子物体
    /// </summary>
    /// <param name="com"></param>
    /// <param name="childName"></param>
    /// <returns></returns>
    public static GameObject GetChildObject(GameObject com, string childName)
    {
        if (com == null)
        {
            return null;
        }
        // Transform.Find matches a direct child by name, and a slash-separated path such as
        // "Panel/Icon" walks down several levels; a missing child gives null rather than an
        // exception.
        var child = com.transform.Find(childName);
        if (child == null)
        {
            return null;
        }
        return child.gameObject;
    }

    

    /// <summary>
    /// 清理GameObject中的全部子物体
    /// </summary>
    /// <param name="com">GameObject</param>
    public static void DisposePrefabChildren(GameObject com)
    {
        if (com == null)
        {
            return;
        }
        // Only direct children are destroyed. Object.Destroy is deferred to the end of the frame,
        // so childCount still includes them until then.
        for (var i = com.transform.childCount - 1; i >= 0; i--)
        {
            Object.Destroy(com.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// 显示隐藏预制体子对象
    /// </summary>
    /// <param name="com">预制体GameObject</param>
    public static void SetPrefabChildrenVisible(GameObject com,bool isS)
    {
        if (com == null)
        {
            return;
        }
        for (var i = com.transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = com.transform.GetChild(i).gameObject;
            // Only children whose own active flag differs are switched, so ones already in the
            // requested state are left alone.
            if (child.activeSelf != isS) {
                child.SetActive(isS);
            }                 
        }
    }

    /// <summary>
    /// 清理FairyGUI.GComponent中的全部子物体
    /// </summary>
    /// <param name="com">GComponent对象</param>
    public static void DisposeChildren(FairyGUI.GComponent com)
    {
        if (com == null)
        {
            return;
        }
        // Counts down from the last index so that indices not yet visited stay valid as children
        // are removed.
        for (var i = com.numChildren - 1; i >= 0; i--)
        {
            com.GetChildAt(i).Dispose();
        }
    }

    
    /// <summary>
    /// 设置Fgui物体在图层z轴上显示
    /// </summary>
    /// <param name="com"></param>
    public static void SetLayerToFGui(FairyGUI.GComponent com)
    {
        if (com == null)
        {
            return;
        }
        // Keeps the container's local x and y and sets its local z to 500.
        com.container.gameObject.transform.localPosition = new Vector3(com.container.gameObject.transform.localPosition.x, com.container.gameObject.transform.localPosition.y, 500);
    }


    /// <summary>
    /// 清理FairyGUi中全部子物体的可见
    /// </summary>
    /// <param name="com">GComponent物体</param>
    public static void SetChildrenVisible(FairyGUI.GComponent com, bool isS)
    {
        if (com == null)
        {
            return;
        }
        // Direct children only; each child's visible flag is set, and nested children keep their
        // own.
        for (var i = com.numChildren - 1; i >= 0; i--)
        {
            com.GetChildAt(i).visible = isS;
        }
    }

    

    /// <summary>
    /// 设置预制体X的好位置
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="x"></param>
    public static void SetPrefabPosX(GameObject prefab, float x)
    {
        // Keeps the current local y and z and replaces only x.
        SetPrefabPos(prefab, x, prefab.gameObject.transform.localPosition.y, prefab.gameObject.transform.localPosition.z);
    }


    /// <summary>
    /// 设置预制体位置
    /// </summary>
    /// <param name="prefab"></param>
    public static void SetPrefabPos(GameObject prefab, float x, float y, float z)
    {
        if (prefab == null)
        {
            return;
        }
        prefab.transform.localPosition = new Vector3(x, y, z);
    }
   
    //Animator播放动作
    public static void PlayAnimator(GameObject item, string action)
    {
        if (item == null) {
            return;
        }
        Animator animator = item.GetComponent(typeof(Animator)) as Animator;
        // A missing Animator is ignored silently, whereas PlayAnimation logs an error for a
        // missing Animation.
        if (animator == null)
        {
            return;
        }
        animator.Play(action);
    }

    //aniamter组件播放动作
    public static void PlayAnimation(GameObject item, string action)
    {
        if (item == null)
        {
            return;
        }
        Animation animation = item.GetComponent(typeof(Animation)) as Animation;
        if (animation == null)
        {
            DebugKit.LogError("找不到Animation");
            return;
        }
        animation.Play(action);
    }


    public static void SetFilter(GameObject pai, string cType, float x, float y, float z)
    {
        // Only the "Color" type is handled: x, y and z become the red, green and blue of the
        // material's _Color with alpha 1, and any other type does nothing. Renderer.material gives
        // this renderer its own material instance.
        if (cType == "Color")
        {
            Renderer rend = (pai.GetComponent(typeof(Renderer)) as Renderer);
            rend.material.SetColor("_Color", new Color(x, y, z));
        }
    }

}
