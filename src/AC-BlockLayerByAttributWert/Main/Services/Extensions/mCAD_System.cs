/*
 * Length units whose values give each unit's size in millimetres, e.g. M = 1000.
 */
namespace csExtensions {
    internal enum dtUnit : int
    {
        MM = 1, 
        CM = 10, 
        DM = 100, 
        M = 1000, 
        KM = 1000000
    }
}
