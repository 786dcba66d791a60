// Marks a flags-enum field so the inspector edits it as a multi-choice mask; no run-time behaviour.
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
}
