// Stand-in for the test platform's NR technology definitions: cell hardware type and the EN-DC configuration of a gNB cell.
namespace VelreFen.Contest.Technologies.Nr
{
    public enum NrCellHwType
    {
        Agnostic
    }

    public enum GnbEnDcConfiguration
    {
        IndependentWithMrdc
    }
}
