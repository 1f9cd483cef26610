class StreamFunctions
{
}
