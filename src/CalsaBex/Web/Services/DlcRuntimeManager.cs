using CalsaBex.Models;
using System.Collections.Concurrent;
using CalsaBex.Dlc;
using CalsaBex.Web.Dlc;
using CalsaBex.Orleans;

namespace CalsaBex.Web.Services;
