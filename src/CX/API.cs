namespace CX.API
{
}
