/*
 * Empty component: its Start and Update do nothing.
 */
using UnityEngine;

public class Bomb : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
