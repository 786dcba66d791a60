namespace Common { }
namespace FlightSimulator.Instruments { }
namespace UsefulFunctions { }
namespace UsefulFunctions.DataHolders { }
