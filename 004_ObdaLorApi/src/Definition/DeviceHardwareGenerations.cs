namespace ObdaLor.Api.Definition
{
}
