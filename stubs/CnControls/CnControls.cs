// Stands in for the CnControls joystick asset: Useful.cs imports its namespace and uses nothing from it.
namespace CnControls
{
}
