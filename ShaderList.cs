/*
 * Component holding a serialized list of shader references, editable in the inspector.
 */
using UnityEngine;
using System.Collections.Generic;

//AssetBundle存盘流程，将list里的shaer存到baseshader.unity3d中
public class ShaderList : MonoBehaviour//为什么要继承monobehavious,否则assetbundle会出问题
{
    public List<Shader> list = new List<Shader>();

}
