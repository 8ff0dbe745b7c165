/*
 * Holds two boolean flags, one for customer and one for delivery address.
 */
namespace SollaVan.Business
{
    class EditConstraint
    {
        public bool Customer;
        public bool DeliveryAddress;
    }
}
