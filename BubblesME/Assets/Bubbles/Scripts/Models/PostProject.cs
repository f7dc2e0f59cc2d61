/*
 * Shape of a JSON reply whose result holds only a project id.
 */
using UnityEngine;

namespace Assets.Bubbles.Scripts.Models
{
    public class PostProject
    {
        public int id { get; set; }
    }
    public class PostProjectRoot
    {
        public PostProject result;
    }
}
