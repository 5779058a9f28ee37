/*
 * Empty type deriving from UnityEngine.Object, base of ComponentObject and DataObject.
 */
using UnityEngine;

public class BaseObject : Object 
{
}
