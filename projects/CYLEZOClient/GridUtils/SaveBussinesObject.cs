/*
 * Save-callback signature; UserGridForm's implementation returns true when the organization was
 * stored.
 */
namespace CYLEZO.Client.GridUtils
{
    public delegate bool SaveBussinesObject(params object[] savedObject);
}
