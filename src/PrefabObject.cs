/*
 * Wraps a GameObject and its Transform with helpers for parenting, local position, rotation and
 * scale, activation, child lookup, raycasts and destruction. An instance either creates an empty
 * GameObject or adopts an existing one, and each setter of gameObject also sets transform to
 * match.
 */
using UnityEngine;
using System;
using BaseFramework;
using UnityEngine.AI;
using Object = UnityEngine.Object;


public class PrefabObject
{
    public GameObject gameObject;

    public Transform transform;

    public object data;

    public PrefabObject()
    {
    }

    public PrefabObject(Transform transform)
    {
        SetPrefab(transform.gameObject);
    }

    public PrefabObject(GameObject prefab)
    {
        SetPrefab(prefab);
    }

    /// <summary>
    /// Destroys any current object first, then adopts prefab or, when it is null, creates an empty
    /// one named "PrefabObject".
    /// </summary>
    public void InitPrefab(GameObject prefab)
    {
        if (this.gameObject != null)
        {
           Destroy();
        }

        this.gameObject = prefab;
        if (this.gameObject == null)
        {
            this.gameObject = new GameObject("PrefabObject");
        }       
        this.transform = this.gameObject.transform;
    }

    public void CreatePrefab(string prefabName)
    {
        // Reuses the current object if there is one; only its name changes.
        if (this.gameObject == null)
        {
            this.gameObject = new GameObject("PrefabObject");
        }

        if (prefabName!=null)
        {
            this.gameObject.name = prefabName;
        }

        this.transform = this.gameObject.transform;
    }

    public void SetPrefab(GameObject prefab)
    {
        // Adopts prefab without destroying the previous object; prefab must not be null, since its
        // transform is read at once.
        this.gameObject = prefab;
        this.transform = this.gameObject.transform;
    }

    public void SetParent(GameObject parent)
    {
        this.transform.SetParent(parent.transform);
    }

    public void SetParent(PrefabObject parent)
    {
        this.transform.SetParent(parent.transform);
    }

    public void SetLocalPosition(float x, float y, float z)
    {
        SetLocalPosition(new Vector3(x, y, z));
    }

    public void SetLocalPositionX(float x)
    {
        // Each single-axis setter keeps the other two local coordinates.
        SetLocalPosition(new Vector3(x, this.transform.localPosition.y, this.transform.localPosition.z));
    }
    public void SetLocalPositionY(float y)
    {
        SetLocalPosition(new Vector3(this.transform.localPosition.x, y, this.transform.localPosition.z));
    }
    public void SetLocalPositionZ(float z)
    {
        SetLocalPosition(new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, z));
    }

    public void SetLocalPosition(Vector3 v)
    {
        this.transform.localPosition = v;
    }

    public void SetLocalRotation(float x, float y, float z)
    {
        SetLocalRotation(new Vector3(x, y, z));
    }

    public void SetLocalRotationX(float x)
    {
        // The other two axes keep their Euler angles, read from the rotation's eulerAngles.
        SetLocalRotation(new Vector3(x, this.transform.localRotation.eulerAngles.y, this.transform.localRotation.eulerAngles.z));
    }
    public void SetLocalRotationY(float y)
    {
        SetLocalRotation(new Vector3(this.transform.localRotation.eulerAngles.x, y, this.transform.localRotation.eulerAngles.z));
    }
    public void SetLocalRotationZ(float z)
    {
        SetLocalRotation(new Vector3(this.transform.localRotation.eulerAngles.x, this.transform.localRotation.eulerAngles.y, z));
    }

    public void SetLocalRotation(Vector3 v)
    {
        // Quaternion.Euler turns the angles into the stored rotation, so reading eulerAngles back
        // can give equivalent values: an x of -30 reads back as 330.
        this.transform.localRotation = Quaternion.Euler(v);
    }

    public void SetAllScale(float v)
    {
        this.transform.localScale = new Vector3(v,v,v);
    }

    /// <summary>
    /// 射线检测
    /// </summary>
    /// <param name="ray"></param>
    /// <returns></returns>
    public object IsRaycast(Ray ray)
    {
        RaycastHit mHit;
        // Casts against the whole physics scene, not only this object; a hit is returned boxed as
        // a RaycastHit, a miss as null.
        if (Physics.Raycast(ray, out mHit))
        {
            return mHit;
        }
        return null;
    }

    public bool visible
    {
        get
        {
            // Uses activeSelf, so an active object under an inactive parent still counts as
            // visible.
            return (this.gameObject != null && this.gameObject.activeSelf);
        }
        set
        {
            if (this.gameObject != null)
            {
                // Setting does nothing when there is no object.
                this.gameObject.SetActive(value);
            }
        }
    }

    public bool isShow
    {
        get
        {
            return visible;
        }
    }

    public GameObject GetChild(string name)
    {
        // Transform.Find searches direct children and accepts a slash path such as "a/b".
        Transform trans = gameObject.transform.Find(name);
        if (trans != null)
        {
            return trans.gameObject;
        }
        return null;
    }

    public GameObject GetChildAt(int index)
    {
        GameObject trans = gameObject;
        if (trans != null)
        {
            // The index follows the transform's child order.
            return trans.transform.GetChild(index).gameObject;
        }
        return null;
    }

    //--- GameObject访问
    public void AddChild(PrefabObject prefab)
    {
        PrefabMgr.AddChild(prefab,this);
    }

    public void AddChild(GameObject prefab)
    {
        // Both overloads hand parenting to PrefabMgr.
        PrefabMgr.AddChild(prefab,this.gameObject);
    }

    public virtual void Destroy()
    {
        if (this.gameObject!=null)
        {
            // Object.Destroy defers destruction to the end of the frame; the field keeps the
            // reference, which Unity's null check reports as null afterwards.
            Object.Destroy(this.gameObject);
        }
    }

    public Animation GetAnimation()
    {
        return this.gameObject.GetComponent<Animation>();
    }

    public NavMeshAgent GetNavMeshAgent()
    {
        return this.gameObject.GetComponent<NavMeshAgent>();
    }
}
