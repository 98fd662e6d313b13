/*
 * An empty table class and row class in the shared table pattern.
 */
using System;
using UnityEngine;

public class DBxxxxxxxxxxxx : DBGeneric<Defxxxxxxxxxxxx>
{

}

[Serializable]
public class Defxxxxxxxxxxxx : DefGeneric
{
}
