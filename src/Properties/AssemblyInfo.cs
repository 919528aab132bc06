// Factory, Messages and StringResources import this namespace; it holds nothing of its own.
namespace KompasImport.Properties
{
}
