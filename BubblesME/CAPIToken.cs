/*
 * Plain holder for one token string; it has no behaviour.
 */
using UnityEngine;

public class CAPIToken
{
    public string token;
}
