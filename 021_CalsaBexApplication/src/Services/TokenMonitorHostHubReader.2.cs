using CalsaBex.Orleans.IGrains;

namespace CalsaBex.Application.Services;
