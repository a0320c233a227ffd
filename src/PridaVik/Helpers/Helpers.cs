namespace PridaVik.Helpers
{
}
