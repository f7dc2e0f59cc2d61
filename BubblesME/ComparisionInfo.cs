/*
 * Describes how to sort a list: the field to order by and whether to sort ascending. The
 * parameterless constructor marks the field as NotSet.
 */
using FendaTo.Framework;
using Newtonsoft.Json;
using System;
using UnityEngine;

[Serializable]
public class ComparisionInfo
{
  [Serializable]
  public enum Types
  {
    Name,
    Type,
    Owner,
    COUNT,
    NotSet
  }

  public Types type;
  public bool isAsc;

  public ComparisionInfo(Types t)
  {
    this.type = t;
  }
  public ComparisionInfo()
  {
    type = Types.NotSet;
  }
}
