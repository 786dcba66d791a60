using UnityEngine;
using Xunit;

public class TrainingRouteTests : EngineTest
{
}
