using CalsaBex.Orleans;

namespace CalsaBex.Web.Dlc;
