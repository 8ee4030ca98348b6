namespace ObdaLor.Api.Models
{
}
