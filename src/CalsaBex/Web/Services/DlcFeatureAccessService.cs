using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using CalsaBex.Orleans;
using CalsaBex.Web.Dlc;

namespace CalsaBex.Web.Services;
