/*
 * Import and Export direction values, numbered from 1.
 */
namespace PrireLor
{
	enum DirectionType { Import = 1, Export };
}
