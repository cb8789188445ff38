/*
 * Contract for molecule renderers, each refreshed into a given viewport rectangle.
 */
using UnityEngine;

interface IMoleculeRenderer
{
    void Initialise ();
    void Setup ();
    void Refresh (Rect viewport);
    void Teardown ();
}
